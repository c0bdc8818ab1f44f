/*
 * Flashes wheelbase firmware over USB DFU when the public doTest flag is set: Update clears the
 * flag and runs the flash on a thread-pool task. The task opens the first device matching two USB
 * IDs, asks for a .bin file, places its bytes as one segment at a fixed start address, downloads
 * and manifests it, and reports progress and failures through ErrorInformer.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using QuavaVex.Services;
using UnityEngine;
using System.IO;
using DeviceProgramming.Memory;
using LibUsbDfu;
using LibUsbDotNet;
using SFB;

public class LibUsbDfuTest : MonoBehaviour
{
    private const ulong StartAddressWheelbase = 0x90000000;

    public string defaultPath = "";
    public bool doTest = false;

    private void Update()
    {
        if (doTest)
        {
            // Clearing the flag before starting means one setting of it starts exactly one run.
            doTest = false;
            Task.Run(DfuTest);
        }
    }

    private void DfuTest()
    {
        Device device;
        try
        {
            device = Device.OpenFirst(UsbDevice.AllDevices, 0x2433, 0xB300);
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorMessage("Didn't find wheelbase in dfu mode");
            ErrorInformer.AddException(e);
            return;
        }


        try
        {
            var fw = StandaloneFileBrowser.OpenFilePanel("Select FW", defaultPath, "bin", false);
            // Cancelling the file panel returns early, and the finally block still closes and
            // disposes the device.
            if (fw == null || fw.Length == 0) return;

            var wbFw = File.ReadAllBytes(fw[0]);
            var segment = new Segment(StartAddressWheelbase, wbFw);
            var memory = new RawMemory();
            memory.TryAddSegment(segment);
            device.DownloadProgressChanged += OnDownloadFileProgress;
            device.DownloadFirmware(memory);
            device.Manifest();
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorMessage("Flashing the wheelbase failed");
            ErrorInformer.AddException(e);
        }
        finally
        {
            device.Close();
            device.Dispose();
        }
    }
        

    public void OnDownloadFileProgress(object sender, ProgressChangedEventArgs eventArgs)
    {
        ErrorInformer.AddErrorMessage($"Download Progress: {eventArgs.ProgressPercentage}");
    }
}
