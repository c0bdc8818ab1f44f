/*
 * Keeps the devices found in DFU bootloader mode. Each discovery pass lists the WinUSB bootloader
 * interfaces and disposes and drops each listed device whose path is gone. It then matches the VID
 * and PID of each new path against the bootloader id table, and creates and initializes a device
 * of the matching type. Devices join the list through AddBootloaderDevice, and every change to the
 * list happens under the list's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MadWizard.WinUSBNet;
using QuavaVex.RenroTorDevices.Devices.BootloaderDevices;
using QuavaVex.Services;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;

namespace QuavaVex.RenroTorDevices.Manager
{
    public static partial class GlobalDeviceManager
    {
        /// <summary>The WinUSB device interface of the DFU bootloaders.</summary>
        private static readonly Guid BootloaderInterfaceGuid = new Guid("3fe809ab-fb91-4cb5-a643-69670d52366e");

        /// <summary>Devices found in bootloader mode, which the UI offers to flash.</summary>
        public static readonly List<RenroTorBootloaderDevice> BootloaderRenroTorDevices = new List<RenroTorBootloaderDevice>();

        public static void AddBootloaderDevice(RenroTorBootloaderDevice device)
        {
            lock (BootloaderRenroTorDevices)
            {
                // Keeps one entry per hash id, so adding the same device twice lists it once.
                if (BootloaderRenroTorDevices.All(known => known.GetDeviceHashId() != device.GetDeviceHashId()))
                {
                    BootloaderRenroTorDevices.Add(device);
                }
            }
        }

        /// <summary>
        /// Each USB device with a bootloader id of the table becomes a bootloader device of that
        /// type; one that is gone is disposed and dropped.
        /// </summary>
        static partial void DiscoverBootloaderDevices()
        {
            USBDeviceInfo[] found = USBDevice.GetDevices(BootloaderInterfaceGuid);
            lock (BootloaderRenroTorDevices)
            {
                foreach (RenroTorBootloaderDevice gone in BootloaderRenroTorDevices.Where(device => found.All(info => info.DevicePath != device.UsbDeviceInfo.DevicePath)).ToList())
                {
                    gone.Dispose();
                    BootloaderRenroTorDevices.Remove(gone);
                }
                // Leaves only paths not yet listed, so a known device is not created again on
                // every pass.
                found = found.Where(info => BootloaderRenroTorDevices.All(device => device.UsbDeviceInfo.DevicePath != info.DevicePath)).ToArray();
            }

            foreach (USBDeviceInfo info in found)
            {
                foreach (KeyValuePair<SimDeviceType, BootloaderDeviceInfo> entry in BootloaderDeviceInfos)
                {
                    // The first id of this type with the same VID and PID, or null when none
                    // matches.
                    PidVidHolder ids = entry.Value.BootloaderIds.FirstOrDefault(id => id.Vid == info.VID && id.Pid == info.PID);
                    if (ids != null)
                    {
                        ErrorInformer.AddMessage($"Found {entry.Key} in bootloader mode: {ids}");
                        new RenroTorBootloaderDeviceOfType(info, ids, entry.Key).Initialize();
                        // Stops at the first matching type, so each path gives at most one device.
                        break;
                    }
                }
            }
        }
    }
}
