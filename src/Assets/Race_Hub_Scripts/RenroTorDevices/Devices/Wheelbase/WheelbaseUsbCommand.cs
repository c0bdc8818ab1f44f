/*
 * Numbers the commands that travel in byte 1 of a report. In a DAO reply, byte 2 echoes the
 * command, after the result byte, and Ask matches it there.
 */
namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The command byte (byte 1 of a report) of the wheelbase protocol.
    /// </summary>
    public enum WheelbaseUsbCommand : byte
    {
        reboot = 1,
        save_settings = 2,
        reload_from_flash = 3,
        get_status = 4,
        reply_status = 5,
        calvelin_status = 6,
        reply_calvelin_status = 7,
        set_active_profile = 8,
        set_number_of_profiles = 9,
        set_default_profile = 10,
        /// <summary>
        /// Carries up to eight register addresses. The reply's values come back in the same slot
        /// order.
        /// </summary>
        start_read_drive_params = 11,
        read_drive_parameters_for_ht_challenge_spec_ver200 = 12,
        success_start_read_drive_parameters_spec_ver200 = 13,
        set_smp_register = 14,
        get_profile_store_header = 15,
        profile_store_header = 16,
        set_led_sequence = 17,
        /// <summary>
        /// Answered by reply_profile. Ask returns null for any other echo.
        /// </summary>
        get_profile = 18,
        reply_profile = 19,
        set_profile = 20,
        /// <summary>
        /// Answered by reply_hardware_setting, one setting per request.
        /// </summary>
        get_hardware_setting = 21,
        reply_hardware_setting = 22,
        set_hardware_setting = 23,
        set_all_leds = 24,
        /// <summary>
        /// Answered by reply_all_leds, with red, green and blue in bytes 3–5 of the reply buffer.
        /// </summary>
        get_all_leds = 25,
        reply_all_leds = 26
    }
}
