/*
 * Sends general pedal commands and reads settings back over a shared DAO. Each public method
 * enqueues a closure on DAO.queue, so the work runs when the queue is processed rather than during
 * the call, and results land on the pedal object instead of being returned. Most replies are
 * judged by byte 0 against the OK status; on success they are deserialized into pedal fields or
 * containers, and failures are logged through ErrorInformer. The firmware and mechanical-override
 * reads also raise the pedal's property-changed event so listeners see the new values.
 */
using System;
using System.Linq;
using System.Text;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Services.USBHandler;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.Utils;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals;

public partial class PedalGeneralFunctionsService
{
    private readonly SafeFileHandleDAOExtended DAO;
    private readonly RenroTorPedal pedal;

    /// <summary>
    /// The DAO and pedal are kept for the service's lifetime; every queued action sends through
    /// this DAO except the read in GetProductSerial.
    /// </summary>
    public PedalGeneralFunctionsService(SafeFileHandleDAOExtended DAO, RenroTorPedal pedal)
    {
        this.DAO = DAO;
        this.pedal = pedal;
    }

    public void SaveAllSettingsWithAction()
    {
        DAO.queue.Enqueue(() =>
        {
            // Sent without reading a reply, so nothing confirms that the save took effect.
            DAO.SendDataNoRead(GeneralFunctionsUtilPIC.SaveAllSettingsDataPackage());
        });
    }

    public void SetFactoryDefaults(byte deviceDefaultType, bool rebootDevice = false)
    {
        DAO.queue.Enqueue(() =>
        {
            // The byte is cast to SimDeviceType only for the log text; the raw byte is what goes
            // into the package.
            ErrorInformer.AddMessage($"Setting Pedal hardware id to {(SimDeviceType) deviceDefaultType}");

            var defaultsData = GeneralFunctionsUtilPIC.SetFactoryDefaults(deviceDefaultType);

            if (rebootDevice)
            {
                //disconnect device and reinstantiate based on DeviceType
                defaultsData[3] = 1;
                defaultsData[4] = 255;
            }

            DAO.SendDataNoRead(defaultsData);
        });
    }

    public void SetProductSerial(string serial)
    {
        DAO.queue.Enqueue(() =>
        {
            // should be 10 characters
            var serialBytes = Encoding.ASCII.GetBytes(serial);
            // The check runs inside the queued action, so a bad length is logged only when the
            // queue reaches it and no request is sent; for example, a 9-character serial is
            // rejected.
            if (serialBytes.Length != 10)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"Incorrect serial number lenght: {serialBytes.Length} - should be 10",
                    Environment.StackTrace);
                return;
            }

            var result = DAO.SendDataWithReturn(GeneralFunctionsUtilPIC.SetProductSerial(serialBytes));
            // A reply code other than 2 is logged and the pedal keeps its old serial.
            if (result[0] != (byte)HIDCommunicationResult.OK)
            {
                ErrorInformer.AddMessageWithTrace("Error while sending serial number", Environment.StackTrace);
                return;
            }

            pedal.SetSerialNumber(serial);
        });
    }

    public void GetProductSerial()
    {
        DAO.queue.Enqueue(() =>
        {
            // This read goes through the pedal's analogService DAO while the action itself sits on
            // this service's queue; the serial is the 10 ASCII bytes from index 2 of an OK reply,
            // and any other reply is dropped without a log.
            var serialResult = pedal.analogService.DAO.SendDataWithReturn(GeneralFunctionsUtilPIC.GetProductSerial());
            if (serialResult[0] == (byte)HIDCommunicationResult.OK)
            {
                var result = Encoding.ASCII.GetString(serialResult, 2, 10);
                pedal.SetSerialNumber(result);
            }
        });
    }

    public unsafe void GetFirmwareVersionWithAction()
    {
        DAO.queue.Enqueue(() =>
        {
            var getFirmwareVersionCommand = StructUtil.Serialize(
                new USB_COMMAND_HEADER_TYPE
                {
                    UsbCollection = (byte) RenroTorDeviceCollection.Advanced,
                    UsbGroupCommand = (byte) RenroTorDeviceSubCommand.USB_GROUP_FIRMWARE
                },
                64);

            // The firmware and hardware-id requests pass an extra argument of 5 to the send; the
            // other requests use the default.
            var data = DAO.SendDataWithReturn(getFirmwareVersionCommand, 5);

            if (data[0] == (byte)HIDCommunicationResult.OK)
            {
                // The checked slice always runs from just past the struct to byte 29, whatever the
                // struct's size: it starts at sizeof + 1, has length 29 − sizeof, and so ends at
                // index 29. Any non-zero byte there means the reply uses the older date-based
                // text, read as 19 bytes from index 2, and the method returns without raising the
                // firmware event.
                var subArray = data.SubArray(sizeof(USB_FIRMWARE_VERSION_RESP) + 1, 29 - sizeof(USB_FIRMWARE_VERSION_RESP));
                if (subArray.Any(x => x != 0))
                {
                    // if error, copy to calc version with old versioning scheme
                    pedal.ParseDateBasedFirmwareVersion(Encoding.Default.GetString(data, 2, 19));
                    return;
                }

                // Only a struct-based version raises the FirmwareVersion event, which carries the
                // firmware and bootloader versions as a tuple.
                pedal.ParseFirmwareVersionStruct(StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP>(data));

                pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.FirmwareVersion,
                    173,
                    (pedal.FirmwareVersion, pedal.BootloaderVersion)));
            }
            else
            {
                ErrorInformer.AddMessageWithTrace(
                    $"GetFirmwareVersion - communication was not successful. Result is {(CommunicationResult) data[0]}",
                    Environment.StackTrace);
            }
        });
    }

    public void GetHardwareIdWithAction()
    {
        DAO.queue.Enqueue(() =>
        {
            var getHardwareIDCommand = GeneralFunctionsUtilPIC.GetFactoryDefaults();


            var result = DAO.SendDataWithReturn(getHardwareIDCommand, 5);
            // A hardware id is taken only from an OK reply with report id 2; it is the fourth byte
            // of the factory-defaults reply.
            if (result[0] == (byte)HIDCommunicationResult.OK && result[1] == (byte)DeviceCollection.General)
                pedal.MechOverridesContainer.HwIdActual = (RenroTorPedalHardwareId) result[3];
        });
    }

    public void RebootDeviceWithAction(bool discardDevice = false)
    {
        DAO.queue.Enqueue(() =>
        {
            var rebootCommand = GeneralFunctionsUtilPIC.RebootDevice();
            if (!DAO.SendDataNoRead(rebootCommand, 5)) ErrorInformer.AddMessageWithTrace("Error while rebooting pedals");

            // The instance is discarded even when the reboot send fails.
            if (discardDevice) pedal.DiscardDeviceInstance();
        });
    }

    public void SetMechOverrideWithAction(MechOverridePropertyType overridePropertyType, byte value,
        bool useBooleanTypeOverride = false)
    {
        DAO.queue.Enqueue(() =>
        {
            // Convert.ToByte maps the flag to 1 or 0. A failed reply is only logged, and no local
            // override value is changed here; in this class only GetMechOverridesWithAction
            // refreshes the container.
            var data = StructUtil.Serialize(new USB_SET_MECH_OVERRIDES_COMMAND_TYPE
                {
                    UsbCollection = DeviceCollection.General,
                    UsbGroupCommand = SubFunctions.Set_Mech_Overrides,
                    OverrideType = overridePropertyType,
                    OverrideValue = value,
                    UseBooleanTypeOverride = Convert.ToByte(useBooleanTypeOverride)
                },
                64);

            var result = DAO.SendDataWithReturn(data);
            if (result[0] != (byte)HIDCommunicationResult.OK)
                ErrorInformer.AddMessageWithTrace("Error while sending Mech Override");
        });
    }

    public void GetMechOverridesWithAction(bool logOverrides = false)
    {
        DAO.queue.Enqueue(() =>
        {
            var getData = StructUtil.Serialize(new USB_GET_MECH_OVERRIDES_COMMAND_TYPE
                {
                    UsbCollection = DeviceCollection.General,
                    UsbGroupCommand = SubFunctions.Get_Mech_Overrides
                },
                64);

            var result = DAO.SendDataWithReturn(getData);
            if (result[0] != (byte)HIDCommunicationResult.OK)
            {
                ErrorInformer.AddMessageWithTrace("Error while getting Mech Override");
                return;
            }

            var structValue = StructUtil.Deserialize<USB_GET_MECH_OVERRIDES_COMMAND_TYPE>(result);
            // overridesLoaded is set before the event is raised, so listeners already see it as
            // true.
            pedal.MechOverridesContainer.SetValuesFromOverrides(structValue.Overrides);
            pedal.MechOverridesContainer.overridesLoaded = true;

            if (logOverrides) ErrorInformer.AddMessage($"Pedal Mech Overrides: {pedal.MechOverridesContainer}");

            pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.DeviceOverrides,
                173, pedal.MechOverridesContainer));
        });
    }

    public void GetMechLayoutWithAction(bool logLayout = false)
    {
        DAO.queue.Enqueue(() =>
        {
            // The request reuses the overrides command struct with the layout sub-command; the
            // reply is read as the layout struct, replaces pedal.MechLayout with a new container
            // and raises no event.
            var getData = StructUtil.Serialize(new USB_GET_MECH_OVERRIDES_COMMAND_TYPE
                {
                    UsbCollection = DeviceCollection.General,
                    UsbGroupCommand = SubFunctions.Get_Mech_Layout
                },
                64);

            var result = DAO.SendDataWithReturn(getData);
            if (result[0] != (byte)HIDCommunicationResult.OK)
            {
                ErrorInformer.AddMessageWithTrace("Error while getting Mech Override");
                return;
            }

            var structValue = StructUtil.Deserialize<USB_GET_MECH_LAYOUT_COMMAND_TYPE>(result);
            pedal.MechLayout = new PedalMechLayoutContainer(structValue.Layout);

            if (logLayout) ErrorInformer.AddMessage($"Pedal Mech Layout: {pedal.MechLayout}");
        });
    }

    public void SetAbsWithAction(bool state)
    {
        // The ABS and profile wrappers queue private helpers, so each request and its reply check
        // run entirely inside the queued action.
        DAO.queue.Enqueue(() => { SetAbs(state); });
    }

    private void SetAbs(bool state)
    {
        var setData = StructUtil.Serialize(new PedalUSBAbsCommand
        {
            UsbCollection = DeviceCollection.General,
            UsbGroupCommand = SubFunctions.SET_GAME_ABS,
            GameAbs = state
        }, 64);

        var result = DAO.SendDataWithReturn(setData);

        // A failure is only logged; pedal.AbsActive is written only by GetAbs, not by this setter.
        if (result[0] != (byte)HIDCommunicationResult.OK)
            ErrorInformer.AddErrorWithTrace(
                $"Error when setting ABS on Pedals: {(CommunicationResult) result[0]}");
    }

    public void GetAbsWithAction()
    {
        DAO.queue.Enqueue(() => { GetAbs(); });
    }

    private void GetAbs()
    {
        var getData = StructUtil.Serialize(new PedalUSBAbsCommand
        {
            UsbCollection = DeviceCollection.General,
            UsbGroupCommand = SubFunctions.GET_GAME_ABS,
        }, 64);

        var result = DAO.SendDataWithReturn(getData);
        // The reply is deserialized first, but AbsActive is set only when the status is 2.
        var structValue = StructUtil.Deserialize<PedalUSBAbsCommand>(result);

        if (result[0] != (byte)HIDCommunicationResult.OK)
        {
            ErrorInformer.AddErrorWithTrace(
                $"Error when setting ABS on Pedals: {(CommunicationResult) result[0]}");
            return;
        }

        pedal.AbsActive = structValue.GameAbs;
    }

    public void GetGameProfileIDWithAction()
    {
        DAO.queue.Enqueue(() => { GetGameProfileID(); });
    }

    private void GetGameProfileID()
    {
        // This request is sized to DAO.BufferSize instead of the fixed 64 bytes the other structs
        // use.
        var getGameProfileData = StructUtil.Serialize(new GetGameProfileIDPackage()
            {
                UsbCollection = (byte)RenroTorDeviceCollection.Advanced,
                UsbGroupCommand = (byte)RenroTorDeviceSubCommand.USB_GROUP_PEDAL,
                ApplicationSetting = (byte)PedalsApplicationSettings.USB_GROUP_GAME_PROFILE_ID
            },
            DAO.BufferSize);

        var result = DAO.SendDataWithReturn(getGameProfileData);
        // A null or non-OK reply leaves currentProfileGuid unchanged and logs nothing.
        if (result != null && result[0] == (byte)HIDCommunicationResult.OK)
        {
            // Bytes 2 to 17 form the GUID in the byte order the Guid(byte[]) constructor expects;
            // that constructor throws unless it gets exactly 16 bytes, and the throw is caught and
            // logged.
            var guidFromData = result.SubArray(2, 16);

            Guid resultGuid;
            try
            {
                resultGuid = new Guid(guidFromData);
            }
            catch (Exception e)
            {
                ErrorInformer.AddMessageWithTrace(e.Message, e.StackTrace);
                return;
            }

            pedal.currentProfileGuid = resultGuid;
        }
    }

    public void SetGameProfileIDWithAction(Guid profileID)
    {
        // profileID is captured by the closure, so the value passed at call time is the one
        // written when the queue runs.
        DAO.queue.Enqueue(() => { SetGameProfileID(profileID); });
    }
}
