using System;
using System.IO;
using System.Linq;
using QuavaVex.Services;
using SFB;
using SimulatedHardware;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SoftwareUpdateTests : EngineFixture
    {
        [Fact]
        public void DfuTestFlashesTheChosenImageToTheWheelbaseInBootloaderMode()
        {
            var wheelbase = new SimulatedWheelbase();
            var reboot = new byte[64];
            reboot[0] = 0x6B;
            reboot[1] = 1;
            wheelbase.Write(1, reboot);
            Assert.Single(SimulatedDevices.DfuDevices);
            var dfuTest = new GameObject("DFU test").AddComponent<LibUsbDfuTest>();

            // Cancelling the file dialog leaves the wheelbase waiting in its bootloader.
            dfuTest.doTest = true;
            RunFrames(1);
            Assert.False(dfuTest.doTest);
            System.Threading.Thread.Sleep(300);
            Assert.Single(SimulatedDevices.DfuDevices);

            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllBytes(image, new byte[] { 1, 17, 2 }.Concat(new byte[5000]).ToArray());
            StandaloneFileBrowser.Answers.Enqueue(image);
            dfuTest.doTest = true;
            RunFrames(1);
            WaitFor(() => wheelbase.Plugged);
            Assert.Empty(SimulatedDevices.DfuDevices);
            Assert.Equal(new Version(1, 17, 2), wheelbase.Firmware);
            Assert.Contains(ErrorInformer.GetLog(), line => line.Contains("Download Progress: 100"));
            SimulatedDevices.Unplug(wheelbase);
        }
    }
}
