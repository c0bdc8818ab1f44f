/*
 * Gives the command byte that the pedal packet builders write into byte 1, after the General
 * collection byte in byte 0. The high nibble groups related commands: 0x1_ for the analog mode,
 * 0x2_ for calibration and deadzones, 0x3_ for the response curve, 0x5_ for RGB and 0x6_ for the
 * general functions.
 */
namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// The command byte (byte 1) of a pedal packet on the General collection.
    /// </summary>
    public enum SubFunctions : byte
    {
        Enter_Bootloader = 0x04,
        Get_Analog_Mode = 0x10,
        Set_Analog_Mode = 0x11,
        Set_Analog_Sensitivity = 0x12,
        /// <summary>
        /// In this group each read sits two below its write: 0x20 reads the maximum that 0x22
        /// writes.
        /// </summary>
        Get_Calibration_Max = 0x20,
        Get_Calibration_Min = 0x21,
        Set_Calibration_Max = 0x22,
        Set_Calibration_Min = 0x23,
        Get_Deadzone_Max = 0x24,
        Get_Deadzone_Min = 0x25,
        Set_Deadzone_Max = 0x26,
        Set_Deadzone_Min = 0x27,
        Get_Calibrations_And_Deadzones = 0x28,
        Set_Calibrations_And_Deadzones = 0x29,
        Get_Response_Curve = 0x30,
        Set_Response_Curve = 0x31,
        Set_Response_Curve_Value = 0x32,
        Get_Response_Curve_Active = 0x33,
        Set_Response_Curve_Active = 0x34,
        Get_Analog_Inputs = 0x40,
        Get_Peripheral_State = 0x41,
        Set_RGB = 0x50,
        Get_RGB = 0x51,
        Save_All_Settings = 0x60,
        Set_Factory_Defaults = 0x61,
        Get_Factory_Defaults = 0x62,
        Set_Serial = 0x63,
        Get_Serial = 0x64,
        Reboot = 0x65,
        Set_Mech_Overrides = 0x70,
        Get_Mech_Overrides = 0x71,
        Get_Mech_Layout = 0x72,
        SET_GAME_ABS = 0x80,
        GET_GAME_ABS = 0x81
    }
}
