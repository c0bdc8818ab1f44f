/*
 * Test panel that reads and changes settings on the first steering wheel returned by
 * GlobalDeviceManager. Start fills two dropdowns with hardware ID and HID descriptor type values.
 * Each public method looks up the wheel again through GetSteeringWheel and does nothing when none
 * is connected. Update refreshes the descriptor type and serial text every frame. Firmware and
 * bootloader versions are written only when the component is enabled.
 */
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using System.Collections.Generic;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel;
using Assets.Race_Hub_Scripts.Services.SimData;

public class SteeringWheelTestScript : MonoBehaviour
{
    public TMP_Dropdown dropdownHwId;
    public TMP_Dropdown dropdownHidDescType;

    public TMP_Text textHidDescType;
    public TMP_Text textSerialNumber;
    public TMP_Text textFirmwareVersion;

    /// <summary>
    /// Passed to SetFactoryDefaults together with the chosen hardware ID.
    /// </summary>
    public Toggle toggleRebootWheelOnSetHwId;

    private void Start()
    {
        rpmTestScript.FillDropdownWithEnum<RenroTorWheelHardwareId>(dropdownHwId);
        rpmTestScript.FillDropdownWithEnum<SteeringWheelDescriptorType>(dropdownHidDescType);
    }

    private void Update()
    {
        if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
            return;

        textHidDescType.text = steeringWheel.HidDescriptorType.ToString();
        textSerialNumber.text = steeringWheel.SerialNumber;
    }

    private void OnEnable()
    {
        if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
            return;

        // Read once per enable, so a wheel connected later appears only after the component is
        // enabled again.
        textFirmwareVersion.text = $"FW Version: " + steeringWheel.FirmwareVersion.PresentableString +
                                           " \nBL Version: " + steeringWheel.BootloaderVersion.PresentableString;
    }

    public void EnterBootloader()
    {
        if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
            return;

        steeringWheel.CommunicationService.EnterBootloaderWithAction();
    }

    public void ExportCurrentSettings()
    {
        // Exports the first wheel's current settings as a profile; with no wheel nothing is
        // exported.
        List<RenroTorSteeringWheel> devices = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

        if (devices.Count == 0)
            return;

        XMLImportExportService.ExportXml(new RenroTorSteeringWheelProfileXML(devices[0]), SimDeviceType.SteeringWheel,
                                          true, XmlImportExportType.Profile);
    }

    public void ImportSettings()
    {
        XMLImportExportService.ImportXML(SimDeviceType.SteeringWheel, XmlImportExportType.Profile);
    }

    public void SetTestSimRunning(bool running)
    {
        GlobalData.GenerateData = running;
    }

    public void OnSetHwId()
    {
        // The dropdown index is used directly as an index into Enum.GetValues, so the dropdown
        // must list the values in that same order.
        RenroTorWheelHardwareId hardwareId = ((RenroTorWheelHardwareId[])Enum.GetValues(typeof(RenroTorWheelHardwareId)))[dropdownHwId.value];

        if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
            return;

        steeringWheel.CommunicationService.SetFactoryDefaults(hardwareId, toggleRebootWheelOnSetHwId.isOn);
    }

    public void OnSetHidDescType()
    {
        SteeringWheelDescriptorType hidDescType = ((SteeringWheelDescriptorType[])Enum.GetValues(typeof(SteeringWheelDescriptorType)))[dropdownHidDescType.value];

        if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
            return;

        steeringWheel.CommunicationService.SetHidDescriptorTypeWithAction(hidDescType);
    }

    public void OnSetSerialNumber(string serial)
    {
        // Serials must be exactly 10 characters; a 9-character entry, for example, only logs a
        // warning and nothing is sent.
        if (serial.Length != 10)
        {
            Debug.LogWarning($"Length of serial is {serial.Length}! must be 10");
            return;
        }
        if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
            return;

        steeringWheel.CommunicationService.SetProductSerial(serial);
    }

    public void OnRebootDevice()
    {
        if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
            return;

        steeringWheel.CommunicationService.RebootDeviceWithAction();
    }

    /// <summary>
    /// Returns the first device in the manager's list; other wheels are never addressed.
    /// </summary>
    private static bool GetSteeringWheel(out RenroTorSteeringWheel steeringWheel)
    {
        List<RenroTorSteeringWheel> steeringWheels = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

        if (steeringWheels.Count == 0)
        {
            steeringWheel = null;
            return false;
        }

        steeringWheel = steeringWheels[0];
        return true;
    }
}
