/*
 * Carries out the request-and-reply side of the wheelbase protocol on the DAO. It builds command
 * packets, sends them, and copies replies into the _wheelbase model and _hardwareSettingsDict.
 * Reads go through Ask, which returns a reply only when the DAO reports OK and byte 2 echoes the
 * expected reply command. Writes use SendDataNoRead and log failures to ErrorInformer. The LED
 * part splits a colour list into packets over fixed 26-slot strips, maps each slot back to a
 * colour index, and pads slots outside the device's strips with black.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.Wheelbase
{
    /// <summary>
    /// Profiles, hardware settings, the base LED colour, drive register reads and the packing of
    /// LED frames. These run on the DAO thread.
    /// </summary>
    public partial class WheelbaseCommunicationService
    {
        /// <summary>Sends and returns the reply if it answers with the expected command, else null.</summary>
        private byte[] Ask<T>(T packet, WheelbaseUsbCommand expectedReply) where T : struct
        {
            // Serializes into a bufferSize report and reads the reply on the incoming report id.
            byte[] buffer = DAO.SendDataWithReturn(StructUtil.Serialize(packet, bufferSize), WheelbaseReportIDs.incoming);
            // Byte 0 is the DAO result, so the device packet starts at byte 1 with its report id
            // and byte 2 is its command. That is why the callers deserialize from offset 1.
            return buffer != null && buffer[0] == (byte)HIDCommunicationResult.OK && buffer[2] == (byte)expectedReply ? buffer : null;
        }

        /// <summary>
        /// value and value2 default to 0 for commands that need no argument.
        /// </summary>
        private static WheelbaseCommandPacket Command(WheelbaseUsbCommand command, ushort value = 0, ushort value2 = 0)
        {
            return new WheelbaseCommandPacket { reportID = (byte)WheelbaseReportIDs.toDevice, command = (byte)command, value = value, value2 = value2 };
        }

        /// <summary>Writes the local profile to a device slot; targetDeviceIndex -1 means its own slot.</summary>
        private bool SendProfile(int profileIndex, int targetDeviceIndex = -1)
        {
            // Throws if profileIndex is outside the local profile list.
            WheelbaseProfile profile = _wheelbase.Profiles[profileIndex];
            // The name is NUL-padded, then cut to NameLength: "Kart" becomes "Kart" plus NULs, and
            // longer names are truncated. Settings are ordered by key, so array index i holds
            // setting i, which is what GetProfileData reads back.
            var packet = new WheelbaseProfilePacket
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.set_profile,
                profileIndex = (byte)(targetDeviceIndex < 0 ? profileIndex : targetDeviceIndex),
                flags = (byte)(profile.IsSimple ? 1 : 0),
                name = Encoding.ASCII.GetBytes(profile.Name.PadRight(WheelbaseProfilePacket.NameLength, '\0').Substring(0, WheelbaseProfilePacket.NameLength)),
                settings = profile.Settings.OrderBy(setting => setting.Key).Select(setting => setting.Value).ToArray(),
                simpleUiSettings = profile.SimpleUISettings.OrderBy(setting => setting.Key).Select(setting => (byte)setting.Value).ToArray()
            };
            // No reply is read, so true only means the write went out.
            if (DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize)))
            {
                return true;
            }
            ErrorInformer.AddErrorWithTrace($"Sending wheelbase profile {profileIndex} failed");
            return false;
        }

        /// <summary>The profile in the slot, or null when it could not be read.</summary>
        private WheelbaseProfile GetProfileData(ushort index)
        {
            // The slot index travels in value.
            byte[] reply = Ask(Command(WheelbaseUsbCommand.get_profile, index), WheelbaseUsbCommand.reply_profile);
            if (reply == null)
            {
                return null;
            }

            // Offset 1 skips the DAO result byte.
            var packet = StructUtil.Deserialize<WheelbaseProfilePacket>(reply, 1);
            // Trimming NULs undoes the padding from SendProfile. Bit 0 of flags is IsSimple.
            var profile = new WheelbaseProfile
            {
                Name = Encoding.ASCII.GetString(packet.name).TrimEnd('\0'),
                IsSimple = (packet.flags & 1) != 0
            };
            // Copies the keys first so that writing values doesn't disturb the enumeration. Only
            // keys the new profile already has are filled, each from the array index equal to its
            // enum value.
            foreach (WheelbaseProfileSettings setting in profile.Settings.Keys.ToList())
            {
                profile.Settings[setting] = packet.settings[(int)setting];
            }
            foreach (WheelbaseProfile.SimpleUISetting setting in profile.SimpleUISettings.Keys.ToList())
            {
                profile.SimpleUISettings[setting] = packet.simpleUiSettings[(int)setting];
            }
            return profile;
        }

        private unsafe void GetAllHardwareSettings()
        {
            // Sends one Ask per setting. A failed read is logged and the old value is kept.
            foreach (WheelbaseHardwareSettings setting in _hardwareSettingsDict.Keys.ToList())
            {
                byte[] reply = Ask(Command(WheelbaseUsbCommand.get_hardware_setting, (ushort)setting), WheelbaseUsbCommand.reply_hardware_setting);
                if (reply == null)
                {
                    ErrorInformer.AddErrorWithTrace($"Reading the wheelbase hardware setting {setting} failed");
                    continue;
                }
                var packet = StructUtil.Deserialize<WheelbaseSetSettingsDataPacket>(reply, 1);
                // Only slot 0 is used. The int-to-uint cast keeps the bits.
                _hardwareSettingsDict[setting] = (uint)packet.values[0];
            }
        }

        private unsafe void SendAllHardwareSettings()
        {
            // One packet per setting. A failed send is logged and the rest are still sent.
            foreach (KeyValuePair<WheelbaseHardwareSettings, uint> setting in _hardwareSettingsDict)
            {
                var packet = new WheelbaseSetSettingsDataPacket { reportID = (byte)WheelbaseReportIDs.toDevice, command = (byte)WheelbaseUsbCommand.set_hardware_setting };
                packet.addrs[0] = (ushort)setting.Key;
                packet.values[0] = (int)setting.Value;
                if (!DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize)))
                {
                    ErrorInformer.AddErrorWithTrace($"Sending the wheelbase hardware setting {setting.Key} failed");
                }
            }
        }

        /// <summary>One colour on every LED: red and green in value, blue in value2.</summary>
        private void SetAllLeds(Color color)
        {
            System.Drawing.Color systemColor = ConverterUtil.ConvertUnityColorToSystemColor(color);
            // For (255, 128, 0), value is 0xFF80 and value2 is 0.
            if (!DAO.SendDataNoRead(StructUtil.Serialize(Command(WheelbaseUsbCommand.set_all_leds, (ushort)(systemColor.R << 8 | systemColor.G), systemColor.B), bufferSize)))
            {
                ErrorInformer.AddErrorWithTrace("Setting the wheelbase LED colour failed");
                return;
            }
            // The model is updated only after the write succeeded.
            _wheelbase.RGB = systemColor;
            _wheelbase.Leds.ForEach(led => led.Color = color);
        }

        /// <summary>Reads the colour the LEDs show, from byte 2 of the reply.</summary>
        private void GetAllLeds()
        {
            byte[] reply = Ask(Command(WheelbaseUsbCommand.get_all_leds), WheelbaseUsbCommand.reply_all_leds);
            if (reply == null)
            {
                ErrorInformer.AddErrorWithTrace("Reading the wheelbase LED colour failed");
                return;
            }
            // Bytes 3–5 of the buffer, which are bytes 2–4 of the packet after the result byte.
            _wheelbase.RGB = System.Drawing.Color.FromArgb(reply[3], reply[4], reply[5]);
            Color color = _wheelbase.RGB.ConvertSystemColorToUnityColor();
            _wheelbase.Leds.ForEach(led => led.Color = color);
        }

        /// <summary>
        /// Only the first MaxRegisters addresses are used. Any extra are ignored and unused slots
        /// stay 0.
        /// </summary>
        private unsafe WheelbaseSetSettingsDataPacket CreateWheelbaseSetSettingsDataPacket(List<int> registersToRead)
        {
            var packet = new WheelbaseSetSettingsDataPacket { reportID = (byte)WheelbaseReportIDs.toDevice, command = (byte)WheelbaseUsbCommand.start_read_drive_params };
            for (int i = 0; i < registersToRead.Count && i < WheelbaseSetSettingsDataPacket.MaxRegisters; i++)
            {
                packet.addrs[i] = (ushort)registersToRead[i];
            }
            return packet;
        }

        private unsafe void GetSmpRegisters(List<int> registersToRead)
        {
            // Null means the read failed, and the model is left untouched.
            WheelbaseSetSettingsDataPacket? reply = ReadWheelbaseSetSettingsDataPacket(registersToRead);
            if (reply == null)
            {
                return;
            }
            WheelbaseSetSettingsDataPacket packet = reply.Value;
            for (int i = 0; i < registersToRead.Count && i < WheelbaseSetSettingsDataPacket.MaxRegisters; i++)
            {
                // The i-th value goes to the i-th address. Addresses past the eighth were not
                // requested and get no result.
                _wheelbase._smpResultsDict[registersToRead[i]] = packet.values[i];
            }
        }

        /// <summary>
        /// The LED colour for a slot of the 26-slot strips, counted from the first LED; slots past
        /// the device's strip length are padding.
        /// </summary>
        private static int ColorIndexOfSlot(int slot, WheelbaseLed firstLed, int deviceStripLength, int colorCount)
        {
            // Shifts the slot so it is relative to firstLed. With 26-slot strips, length 13 and
            // firstLed at strip 0 index 0, slot 28 gives strip 1, index 2, colour 15, while slot
            // 15 has index 15 ≥ 13 and gives −1.
            int strip = slot / maxStripLength - firstLed.StripIndex, indexInStrip = slot % maxStripLength - firstLed.IndexInStrip;
            int colorIndex = strip * deviceStripLength + indexInStrip;
            // Negative results, including slots on strips before firstLed's, mean padding to the
            // callers.
            return indexInStrip < 0 || indexInStrip >= deviceStripLength || colorIndex >= colorCount ? -1 : colorIndex;
        }

        private unsafe WheelbaseLedLightSequence SetLedSequencePacket(IReadOnlyList<System.Drawing.Color> colors, int ledCountTotal, int packetIndex, WheelbaseLed firstLed,
            int deviceStripLength, int packagesToBeSent, ref int currentStripIndex, ref int deviceLedIndex)
        {
            // Packet n covers ledCountPerPacket consecutive slots starting at n times that count.
            int firstSlot = packetIndex * ledCountPerPacket;
            // The strip and start come from the first slot. count shortens the last packet, and
            // only the last packet sets refreshLeds, so the device shows the frame once it is
            // complete.
            var sequence = new WheelbaseLedLightSequence
            {
                stripIndex = (byte)(firstSlot / maxStripLength),
                startIndex = (byte)(firstSlot % maxStripLength),
                count = (byte)Math.Min(ledCountPerPacket, ledCountTotal - firstSlot),
                refreshLeds = (byte)(packetIndex == packagesToBeSent - 1 ? 1 : 0)
            };
            // Each LED takes three bytes: R, G, B.
            for (int i = 0; i < sequence.count; i++)
            {
                int colorIndex = ColorIndexOfSlot(firstSlot + i, firstLed, deviceStripLength, colors.Count);
                // Padding slots are sent black.
                System.Drawing.Color color = colorIndex < 0 ? System.Drawing.Color.Black : colors[colorIndex];
                sequence.colors[i * 3] = color.R;
                sequence.colors[i * 3 + 1] = color.G;
                sequence.colors[i * 3 + 2] = color.B;
            }
            // The refs report the slot after this packet as a strip and an index.
            currentStripIndex = (firstSlot + sequence.count) / maxStripLength;
            deviceLedIndex = (firstSlot + sequence.count) % maxStripLength;
            return sequence;
        }

        private unsafe WheelbaseLedLightSequence16Bit SetLedSequencePacket16Bit(ushort[] colors, int ledCountTotal, int packetIndex, WheelbaseLed firstLed,
            int deviceStripLength, int packagesToBeSent, ref int currentStripIndex, ref int deviceLedIndex)
        {
            // The same slot mapping as the 8-bit version, with ledCountPerPacket16Bit slots of one
            // ushort each.
            int firstSlot = packetIndex * ledCountPerPacket16Bit;
            var sequence = new WheelbaseLedLightSequence16Bit
            {
                stripIndex = (byte)(firstSlot / maxStripLength),
                startIndex = (byte)(firstSlot % maxStripLength),
                count = (byte)Math.Min(ledCountPerPacket16Bit, ledCountTotal - firstSlot),
                refreshLeds = (byte)(packetIndex == packagesToBeSent - 1 ? 1 : 0)
            };
            for (int i = 0; i < sequence.count; i++)
            {
                int colorIndex = ColorIndexOfSlot(firstSlot + i, firstLed, deviceStripLength, colors.Length);
                // Padding slots get 0.
                sequence.colors[i] = colorIndex < 0 ? (ushort)0 : colors[colorIndex];
            }
            // The refs report the slot after this packet.
            currentStripIndex = (firstSlot + sequence.count) / maxStripLength;
            deviceLedIndex = (firstSlot + sequence.count) % maxStripLength;
            return sequence;
        }
    }
}
