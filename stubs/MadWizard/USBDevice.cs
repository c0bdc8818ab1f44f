// Stand-in for the MadWizard WinUSBNet library's device listing: the devices present on the WinUSB
// interface are the simulated devices waiting in DFU mode.
using System;
using System.Linq;
using SimulatedHardware;

namespace MadWizard.WinUSBNet
{
    public class USBDeviceInfo
    {
        public int VID { get; internal set; }
        public int PID { get; internal set; }
        public string DevicePath { get; internal set; }
        public string Manufacturer { get; internal set; }
        public string DeviceDescription { get; internal set; }
    }

    public static class USBDevice
    {
        public static USBDeviceInfo[] GetDevices(Guid interfaceGuid)
        {
            return SimulatedDevices.DfuDevices.Select(device => new USBDeviceInfo
            {
                VID = device.Vid, PID = device.Pid, DevicePath = device.Path, Manufacturer = "Calvelin RenroTor", DeviceDescription = "DFU bootloader"
            }).ToArray();
        }
    }
}
