using System;
using QuavaVex.Services.DAO;

namespace QuavaVex.Utils
{
    /// <summary>
    /// Builds the 64-byte packets of a pedal set's general functions: save, factory defaults,
    /// serial and reboot. A factory-defaults packet carries the hardware id in byte 2 and, in
    /// bytes 3 and 4, 1 and 255 to reboot afterwards.
    /// </summary>
    public static class GeneralFunctionsUtilPIC
    {
        private static byte[] Packet(SubFunctions command)
        {
            var packet = new byte[64];
            packet[0] = (byte)DeviceCollection.General;
            packet[1] = (byte)command;
            return packet;
        }

        public static byte[] SaveAllSettingsDataPackage() => Packet(SubFunctions.Save_All_Settings);
        public static byte[] GetFactoryDefaults() => Packet(SubFunctions.Get_Factory_Defaults);
        public static byte[] GetProductSerial() => Packet(SubFunctions.Get_Serial);
        public static byte[] RebootDevice() => Packet(SubFunctions.Reboot);

        public static byte[] SetFactoryDefaults(byte deviceDefaultType)
        {
            byte[] packet = Packet(SubFunctions.Set_Factory_Defaults);
            packet[2] = deviceDefaultType;
            return packet;
        }

        /// <summary>The 10 ASCII bytes of the serial from byte 2.</summary>
        public static byte[] SetProductSerial(byte[] serial)
        {
            byte[] packet = Packet(SubFunctions.Set_Serial);
            Array.Copy(serial, 0, packet, 2, serial.Length);
            return packet;
        }
    }
}
