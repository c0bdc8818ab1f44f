using System.Drawing;
using QuavaVex.Services.DAO;

namespace QuavaVex.Utils
{
    /// <summary>
    /// Builds the 64-byte packets for a pedal set's solid RGB colour; replies carry R, G, B from
    /// byte 2 and the brightness in byte 5.
    /// </summary>
    public static class LEDUtilPIC
    {
        public static byte[] CreateSetRGBDataPackage(Color color)
        {
            var packet = new byte[64];
            packet[0] = (byte)DeviceCollection.General;
            packet[1] = (byte)SubFunctions.Set_RGB;
            packet[2] = color.R;
            packet[3] = color.G;
            packet[4] = color.B;
            return packet;
        }

        public static byte[] CreateGetRGBBrightnessDataPackage()
        {
            var packet = new byte[64];
            packet[0] = (byte)DeviceCollection.General;
            packet[1] = (byte)SubFunctions.Get_RGB;
            return packet;
        }
    }
}
