/*
 * Builds the byte arrays for a pedal set's analog pins. Packet fills the collection, command and
 * pin bytes, and PacketWithValues adds 16-bit values after them, two bytes each from byte 3. Most
 * builders are one-line calls to one of these two. The response curve chunk builders instead put a
 * start index and a count in bytes 3 and 4, with the points after them.
 */
using QuavaVex.Services.DAO;

namespace QuavaVex.Utils
{
    /// <summary>
    /// Builds the 64-byte analog packets of a pedal set: [0] General collection, [1] command,
    /// [2] pin, then big-endian values. Replies carry big-endian values from byte 2 of the report.
    /// </summary>
    public static class AnalogUtilPIC
    {
        private const int PacketSize = 64;

        private static byte[] Packet(SubFunctions command, int pinNum = 0)
        {
            var packet = new byte[PacketSize];
            packet[0] = (byte)DeviceCollection.General;
            packet[1] = (byte)command;
            // The pin is cut to one byte; builders without a pin leave byte 2 at 0.
            packet[2] = (byte)pinNum;
            return packet;
        }

        private static byte[] PacketWithValues(SubFunctions command, int pinNum, params int[] values)
        {
            byte[] packet = Packet(command, pinNum);
            for (int i = 0; i < values.Length; i++)
            {
                // Value i fills bytes 3+2i and 4+2i, high byte first, so 1000 (0x03E8) becomes
                // 0x03, 0xE8; bits above 16 are lost.
                packet[3 + i * 2] = (byte)(values[i] >> 8);
                packet[4 + i * 2] = (byte)values[i];
            }
            return packet;
        }

        public static byte[] CreateGetAnalogmodeDataPackage(int pinNum) => Packet(SubFunctions.Get_Analog_Mode, pinNum);
        public static byte[] CreateSetAnalogDataPackage(int pinNum, int mode) => PacketWithValues(SubFunctions.Set_Analog_Mode, pinNum, mode);
        /// <summary>
        /// The sensitivity is sent as a 16-bit value with pin 0, so it lands in byte 4 and byte 3
        /// stays 0.
        /// </summary>
        public static byte[] CreateSetAnalogSensitivityDataPackage(byte sensitivity) => PacketWithValues(SubFunctions.Set_Analog_Sensitivity, 0, sensitivity);
        public static byte[] CreateGetCalibrationMaxDataPackage(int pinNum) => Packet(SubFunctions.Get_Calibration_Max, pinNum);
        public static byte[] CreateGetCalibrationMinDataPackage(int pinNum) => Packet(SubFunctions.Get_Calibration_Min, pinNum);
        public static byte[] CreateSetCalibrationMaxDataPackage(int pinNum, ushort value) => PacketWithValues(SubFunctions.Set_Calibration_Max, pinNum, value);
        public static byte[] CreateSetCalibrationMinDataPackage(int pinNum, ushort value) => PacketWithValues(SubFunctions.Set_Calibration_Min, pinNum, value);
        public static byte[] CreateGetDeadzoneMaxDataPackage(int pinNum) => Packet(SubFunctions.Get_Deadzone_Max, pinNum);
        public static byte[] CreateGetDeadzoneMinDataPackage(int pinNum) => Packet(SubFunctions.Get_Deadzone_Min, pinNum);
        public static byte[] CreateSetDeadzoneMaxDataPackage(int pinNum, ushort percent) => PacketWithValues(SubFunctions.Set_Deadzone_Max, pinNum, percent);
        public static byte[] CreateSetDeadzoneMinDataPackage(int pinNum, ushort percent) => PacketWithValues(SubFunctions.Set_Deadzone_Min, pinNum, percent);
        public static byte[] CreateGetCalibrationsAndDeadzonesDataPackage(int pinNum) => Packet(SubFunctions.Get_Calibrations_And_Deadzones, pinNum);

        public static byte[] CreateSetCalibrationsAndDeadzonesDataPackage(int pinNum, ushort calibrationMax, ushort calibrationMin,
            ushort deadzoneMaxPercent, ushort deadzoneMinPercent, bool responseCurveActive)
        {
            // The five values fill bytes 3 to 12 in this order, with the curve flag sent as 0 or
            // 1.
            return PacketWithValues(SubFunctions.Set_Calibrations_And_Deadzones, pinNum, calibrationMax, calibrationMin,
                deadzoneMaxPercent, deadzoneMinPercent, responseCurveActive ? 1 : 0);
        }

        /// <summary>Sets one curve point, as a percent of full scale.</summary>
        public static byte[] CreateSetResponseCurveValueDataPackage(int pinNum, int curveIndex, int percent) =>
            PacketWithValues(SubFunctions.Set_Response_Curve_Value, pinNum, curveIndex, percent);

        /// <summary>Points startIndex..startIndex+count-1 of the curve, each big-endian from byte 5.</summary>
        public static byte[] CreateSetResponseCurveChunkDataPackage(int pinNum, ushort[] curve, int startIndex, int count)
        {
            byte[] packet = Packet(SubFunctions.Set_Response_Curve, pinNum);
            packet[3] = (byte)startIndex;
            // Start index and count are single bytes. Points begin at byte 5, so at most 29 fit,
            // and a larger count throws; startIndex 10 with count 3 writes curve[10..12] into
            // bytes 5 to 10.
            packet[4] = (byte)count;
            for (int i = 0; i < count; i++)
            {
                packet[5 + i * 2] = (byte)(curve[startIndex + i] >> 8);
                packet[6 + i * 2] = (byte)curve[startIndex + i];
            }
            return packet;
        }

        public static byte[] CreateGetResponseCurveChunkDataPackage(int pinNum, int startIndex, int count)
        {
            // Same header as the set chunk, with no points.
            byte[] packet = Packet(SubFunctions.Get_Response_Curve, pinNum);
            packet[3] = (byte)startIndex;
            packet[4] = (byte)count;
            return packet;
        }

        /// <summary>
        /// The flag is sent as a 16-bit 0 or 1 in bytes 3 and 4.
        /// </summary>
        public static byte[] CreateSetResponseCurveActiveStateDataPackage(int pinNum, bool active) =>
            PacketWithValues(SubFunctions.Set_Response_Curve_Active, pinNum, active ? 1 : 0);

        public static byte[] CreateGetResponseCurveActiveStateDataPackage(int pinNum) => Packet(SubFunctions.Get_Response_Curve_Active, pinNum);
        /// <summary>
        /// These two take no pin, so byte 2 is 0.
        /// </summary>
        public static byte[] CreateGetAnalogInputsDataPackage() => Packet(SubFunctions.Get_Analog_Inputs);
        public static byte[] CreateGetPeripheralStateDataPackage() => Packet(SubFunctions.Get_Peripheral_State);
    }
}
