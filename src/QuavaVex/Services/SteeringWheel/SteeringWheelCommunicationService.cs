/*
 * Builds 64-byte wheel packets and hands them to the wheel's DAO, mostly as queued actions, so
 * that replies update the RenroTorSteeringWheel model. Packet puts the General collection in byte
 * 0 and the given command bytes from byte 1 on. Send logs a failed packet whose reply is not read,
 * and Ask returns a reply only when its first byte reports OK. Status polls go through the
 * replacement queue and LED streaming goes through SendAllLeds. EnterBootloaderDirectly is the one
 * call that skips the queue.
 */
using System;
using System.Text;
using Mediators.LedRendering;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.Services.DAO;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using UnityEngine;

namespace QuavaVex.Services.SteeringWheel
{
    /// <summary>
    /// Talks to a steering wheel: every ...WithAction call queues its command on the wheel's DAO.
    /// Wheel commands go to the General collection with the command in byte 1; LED commands use the
    /// LED group and name the LED command in byte 2.
    /// </summary>
    public class SteeringWheelCommunicationService
    {
        private const byte General = 2;
        /// <summary>
        /// The bootloader, factory-defaults, serial and reboot values equal those in SubFunctions
        /// for the pedals.
        /// </summary>
        private const byte EnterBootloader = 0x04, Status = 0x10, GetHidDescriptor = 0x11, SetHidDescriptor = 0x12, SetRotaryMode = 0x20,
            SetClutchSettings = 0x21, SetPushButtonMode = 0x22, SetRockerSwitchMode = 0x23, LedGroup = 0x52, SetFactoryDefaultsCommand = 0x61,
            SetSerial = 0x63, GetSerial = 0x64, Reboot = 0x65;
        private const byte LedOverallState = 2, LedStream = 3;
        /// <summary>
        /// At 3 bytes per LED, 19 LEDs fill bytes 6 to 62, the most that fit after the six header
        /// bytes of a 64-byte packet.
        /// </summary>
        private const int LedsPerPacket = 19;

        /// <summary>
        /// All traffic goes through this DAO, and results are written into _wheel.
        /// </summary>
        private readonly SafeFileHandleDAOExtended _dao;
        private readonly RenroTorSteeringWheel _wheel;

        /// <summary>The modes last sent, which a profile snapshot keeps.</summary>
        public readonly AbsoluteEncoderMode[] RotaryModes = new AbsoluteEncoderMode[3];
        /// <summary>
        /// The setters write these arrays before they queue the command, so an index outside an
        /// array's size throws at the call and nothing is queued.
        /// </summary>
        public readonly PushButtonMode[] PushButtonModes = new PushButtonMode[SteeringWheelButtonLedGroup.PushButtonCount];
        public readonly RockerSwitchMode[] RockerSwitchModes = new RockerSwitchMode[2];

        public SteeringWheelCommunicationService(SafeFileHandleDAOExtended dao, RenroTorSteeringWheel wheel)
        {
            _dao = dao;
            _wheel = wheel;
        }

        /// <summary>
        /// The header goes in from byte 1, so Packet(LedGroup, LedStream, n) fills bytes 1 to 3;
        /// every later byte stays zero until the caller fills it.
        /// </summary>
        private static byte[] Packet(params byte[] header)
        {
            var packet = new byte[64];
            packet[0] = General;
            header.CopyTo(packet, 1);
            return packet;
        }

        /// <summary>
        /// A false result is only logged, and the caller goes on.
        /// </summary>
        private void Send(byte[] packet, string what)
        {
            if (!_dao.SendDataNoRead(packet))
            {
                ErrorInformer.AddErrorMessage($"{_wheel.GetDeviceName()}: {what} was not sent");
            }
        }

        /// <summary>Sends and returns the reply, or null when it failed.</summary>
        private byte[] Ask(byte[] packet, string what)
        {
            byte[] reply = _dao.SendDataWithReturn(packet);
            // A null reply and a non-OK result code both count as failure; callers read their data
            // from byte 2 on.
            if (reply == null || reply[0] != (byte)HIDCommunicationResult.OK)
            {
                ErrorInformer.AddErrorMessage($"{_wheel.GetDeviceName()}: {what} got no answer");
                return null;
            }
            return reply;
        }

        public void GetFirmwareVersionWithAction()
        {
            _dao.AddToQueue(() =>
            {
                // The firmware request is only the two-byte header on the Advanced collection,
                // serialized into a 64-byte packet.
                byte[] command = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE
                {
                    UsbCollection = (byte)RenroTorDeviceCollection.Advanced,
                    UsbGroupCommand = (byte)RenroTorDeviceSubCommand.USB_GROUP_FIRMWARE
                }, 64);
                // Unlike Ask, this drops a missing or failed reply without a log entry.
                byte[] reply = _dao.SendDataWithReturn(command, 5);
                if (reply != null && reply[0] == (byte)HIDCommunicationResult.OK)
                {
                    // Reply bytes 2 to 7 become the firmware and bootloader numbers, in the
                    // struct's field order.
                    _wheel.ParseFirmwareVersionStruct(StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP>(reply));
                }
            });
        }

        public void GetProductSerialWithAction()
        {
            _dao.AddToQueue(() =>
            {
                byte[] reply = Ask(Packet(GetSerial), "the serial request");
                if (reply != null)
                {
                    // The serial is the 10 ASCII bytes in reply bytes 2 to 11, the length
                    // SetProductSerial requires.
                    _wheel.SetSerialNumber(Encoding.ASCII.GetString(reply, 2, 10));
                }
            });
        }

        public void SetProductSerial(string serial)
        {
            _dao.AddToQueue(() =>
            {
                byte[] serialBytes = Encoding.ASCII.GetBytes(serial);
                // The length is counted in encoded bytes, so a 9- or 11-character serial is logged
                // with a trace and not sent.
                if (serialBytes.Length != 10)
                {
                    ErrorInformer.AddMessageWithTrace($"Incorrect serial number length: {serialBytes.Length} - should be 10");
                    return;
                }
                byte[] packet = Packet(SetSerial);
                // The serial goes into bytes 2 to 11, where the get reply carries it.
                serialBytes.CopyTo(packet, 2);
                if (Ask(packet, "the new serial") != null)
                {
                    // The model takes the new serial only once the wheel answers OK.
                    _wheel.SetSerialNumber(serial);
                }
            });
        }

        public void GetHidDescriptorTypeWithAction()
        {
            _dao.AddToQueue(() =>
            {
                byte[] reply = Ask(Packet(GetHidDescriptor), "the HID descriptor request");
                if (reply != null)
                {
                    // Byte 2 is cast straight to the enum, so a value with no named member is kept
                    // as its number.
                    _wheel.HidDescriptorType = (SteeringWheelDescriptorType)reply[2];
                }
            });
        }

        /// <summary>The wheel presents itself with the new descriptor after its next start.</summary>
        public void SetHidDescriptorTypeWithAction(SteeringWheelDescriptorType descriptorType)
        {
            _dao.AddToQueue(() => Send(Packet(SetHidDescriptor, (byte)descriptorType), "the HID descriptor"));
        }

        /// <summary>Reads the LED state and whether each clutch paddle is connected; only the latest request waits.</summary>
        public void GetStatusPacketWithAction()
        {
            _dao.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus, () =>
            {
                byte[] reply = Ask(Packet(Status), "the status request");
                if (reply == null)
                {
                    return;
                }
                _wheel.LedOverallState = (LED_OVERALL_STATE_TYPE)reply[2];
                ClutchPaddle[] clutchPaddles = _wheel.InputHolder.GetClutchPaddles();
                for (int i = 0; i < clutchPaddles.Length; i++)
                {
                    // Paddle i's connection state is in byte 3+i, so two paddles read bytes 3 and
                    // 4.
                    clutchPaddles[i].ConnectionState = (ConnectionState)reply[3 + i];
                }
            });
        }

        public void SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE ledOverallState)
        {
            _dao.AddToQueue(() =>
            {
                Send(Packet(LedGroup, LedOverallState, (byte)ledOverallState), "the LED state");
                _wheel.LedOverallState = ledOverallState;
            });
        }

        public void SetAbsoluteRotaryModeWithAction(int index, AbsoluteEncoderMode mode)
        {
            // RotaryModes holds 3 entries, so index must be 0 to 2.
            RotaryModes[index] = mode;
            _dao.AddToQueue(() => Send(Packet(SetRotaryMode, (byte)index, (byte)mode), $"rotary switch {index}'s mode"));
        }

        public void SetClutchSettingsWithAction(int index, ConnectionState connectionState, ClutchPaddle.WheelPaddleMode mode, byte bitePoint)
        {
            // Index, connection state, mode and bite point fill bytes 2 to 5; unlike the mode
            // setters, nothing is kept locally.
            _dao.AddToQueue(() => Send(Packet(SetClutchSettings, (byte)index, (byte)connectionState, (byte)mode, bitePoint), $"clutch paddle {index}'s settings"));
        }

        public void SetPushButtonModeWithAction(int index, PushButtonMode mode)
        {
            PushButtonModes[index] = mode;
            _dao.AddToQueue(() => Send(Packet(SetPushButtonMode, (byte)index, (byte)mode), $"push button {index}'s mode"));
        }

        public void SetRockerSwitchModeWithAction(int index, RockerSwitchMode mode)
        {
            // RockerSwitchModes holds 2 entries, so index must be 0 or 1.
            RockerSwitchModes[index] = mode;
            _dao.AddToQueue(() => Send(Packet(SetRockerSwitchMode, (byte)index, (byte)mode), $"rocker switch {index}'s mode"));
        }

        /// <summary>Queues a ready-made command whose answer only confirms it.</summary>
        public void SendUsbCommandWithReturn(byte[] command)
        {
            // The command goes out as given, so the caller sets its collection byte; byte 1 names
            // it in the log.
            _dao.AddToQueue(() => Ask(command, $"command {command[1]}"));
        }

        /// <summary>
        /// Sends the wheel's LED colours from the LED mediator's transmission buffer, corrected for the
        /// LEDs as the pedals' and wheelbase's are, in packets of 19 LEDs: count, offset and R, G, B per
        /// LED. It runs when the queues are empty.
        /// </summary>
        public void SetAllLedsWithAction()
        {
            _dao.SendAllLeds(() =>
            {
                // The buffer is looked up by the wheel's hash id.
                LedColorBuffer buffer = LedMediatorSteeringWheel.GetBufferForTransmission(_wheel.GetDeviceHashId());
                var leds = buffer.GetBuffer();
                // For example, 40 LEDs go out at offsets 0, 19 and 38 with counts 19, 19 and 2.
                for (int offset = 0; offset < leds.Count; offset += LedsPerPacket)
                {
                    int count = Math.Min(LedsPerPacket, leds.Count - offset);
                    // The offset is split high byte first into bytes 4 and 5, so offset 300 is
                    // sent as 0x01, 0x2C.
                    byte[] packet = Packet(LedGroup, LedStream, (byte)count, (byte)(offset >> 8), (byte)offset);
                    for (int i = 0; i < count; i++)
                    {
                        Color32 color = ColorUnityColorToLEDConversionUtil.GetLEDColor(leds[offset + i].Color);
                        packet[6 + i * 3] = color.r;
                        packet[7 + i * 3] = color.g;
                        packet[8 + i * 3] = color.b;
                    }
                    if (!_dao.SendDataNoRead(packet))
                    {
                        ErrorInformer.AddMessageWithTrace("Steering wheel LED colors were not set successfully");
                        // After a failed packet the later packets of this pass are not sent.
                        break;
                    }
                }
                // This is cleared after a failure too, so the buffer does not stay marked as in
                // transmission.
                buffer.isBeingTransmitted = false;
            });
        }

        /// <summary>Sets the hardware id and resets the settings; with reboot, the wheel starts anew.</summary>
        public void SetFactoryDefaults(RenroTorWheelHardwareId hardwareId, bool reboot)
        {
            // Bytes 2 to 4 carry the hardware id, then 1 and 255 with reboot, or 0 and 0 without
            // it.
            _dao.AddToQueue(() => Send(Packet(SetFactoryDefaultsCommand, (byte)hardwareId, (byte)(reboot ? 1 : 0), (byte)(reboot ? 255 : 0)), "the factory defaults"));
        }

        public void RebootDeviceWithAction()
        {
            _dao.AddToQueue(() => Send(Packet(Reboot), "the reboot"));
        }

        public void EnterBootloaderWithAction()
        {
            // Queued, this waits its turn behind earlier commands; a direct call does not.
            _dao.AddToQueue(EnterBootloaderDirectly);
        }

        /// <summary>Sends the bootloader command at once, past the queue.</summary>
        public void EnterBootloaderDirectly()
        {
            // No reply is read.
            _dao.SendDataNoRead(Packet(EnterBootloader), 5);
        }
    }
}
