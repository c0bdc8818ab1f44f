// Stand-in for the hardware: a simulated Forte wheelbase. One collection carries the commands,
// their replies and the joystick reports. It keeps profiles, hardware settings, drive registers
// and status; every change sets the unsaved flag, which saving clears and reloading restores. It
// answers the high-torque challenge as the app computes it, and keeps the colours of the LED
// sequences. The command bytes are the app's (WheelbaseUsbCommand, WheelbaseReportIDs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SimulatedHardware
{
    public class SimulatedWheelbase : SimulatedHidDevice
    {
        private const byte Incoming = 0x6A;
        private const int ProfileSize = 52, SettingsCount = 8, RegisterCount = 8, HighTorqueRegister = 0x2A1;
        private const uint HighTorqueBit = 1, UnsavedBit = 2;

        public class State
        {
            public List<byte[]> Profiles = new List<byte[]>();
            public readonly Dictionary<ushort, int> HardwareSettings = new Dictionary<ushort, int>();
            public byte ActiveProfile, DefaultProfile;

            public State Copy()
            {
                var copy = new State { Profiles = Profiles.Select(profile => (byte[])profile.Clone()).ToList(), ActiveProfile = ActiveProfile, DefaultProfile = DefaultProfile };
                foreach (var setting in HardwareSettings)
                {
                    copy.HardwareSettings[setting.Key] = setting.Value;
                }
                return copy;
            }
        }

        public string Serial = "WB00000001";
        /// <summary>The report id of its joystick reports: 1, or 2 for a built-in joystick.</summary>
        public byte JoystickReportId = 1;
        public Version Firmware = new Version(1, 15, 230);
        public byte SystemStatus = 1;
        public byte DefaultProfilesCount = 2;
        public State Current = new State(), Flash;
        public uint StatusBits;
        public short Angle, Torque;
        public ushort X = 32768;
        public uint Buttons;
        public readonly Dictionary<int, int> Registers = new Dictionary<int, int> { { HighTorqueRegister, 0 }, { 0x2B0, 41 }, { 0x2B1, 48 } };
        public byte[] BaseColor = new byte[3];
        /// <summary>The colours of the three LED strips, as the last sequences set them.</summary>
        public readonly byte[][][] StripColors = Enumerable.Range(0, 3).Select(strip => Enumerable.Range(0, 26).Select(led => new byte[3]).ToArray()).ToArray();
        public int LedFramesShown;
        private ushort[] _registersToRead = new ushort[0];
        private uint _challenge;
        private readonly Random _random = new Random();

        public SimulatedWheelbase() : base("vid_2433&pid_b200&rev_0100", 1, 1)
        {
            foreach (string name in new[] { "Default", "Comfort", "Race" })
            {
                Current.Profiles.Add(Profile(name, 900, 60));
            }
            foreach (ushort address in new ushort[] { 0x100, 0x101, 0x102, 0x103 })
            {
                Current.HardwareSettings[address] = 0;
            }
            Flash = Current.Copy();
        }

        /// <summary>A profile as the device stores it: flags, a 16-byte name, 8 settings and 3 simple UI settings.</summary>
        public static byte[] Profile(string name, int maxAngle, int strength)
        {
            var profile = new byte[ProfileSize];
            Encoding.ASCII.GetBytes(name).Take(16).ToArray().CopyTo(profile, 1);
            BitConverter.GetBytes(maxAngle).CopyTo(profile, 17);
            BitConverter.GetBytes(strength).CopyTo(profile, 21);
            return profile;
        }

        protected override byte[] HandleCommand(byte[] packet)
        {
            lock (this)
            {
                ushort value = BitConverter.ToUInt16(packet, 2), value2 = BitConverter.ToUInt16(packet, 4);
                switch (packet[1])
                {
                    case 1:
                        SimulatedDevices.EnterDfu(this, 0x2433, 0xB300, (address, image) =>
                        {
                            Firmware = ImageVersion(image);
                            SimulatedDevices.Plug(this);
                        });
                        return null;
                    case 2:
                        Flash = Current.Copy();
                        StatusBits &= ~UnsavedBit;
                        return null;
                    case 3:
                        Current = Flash.Copy();
                        StatusBits &= ~UnsavedBit;
                        return null;
                    case 4:
                        return StatusReply();
                    case 6:
                        return Report(Incoming, new byte[] { 7, (byte)Firmware.Major, (byte)Firmware.Minor, (byte)Firmware.Build }.Concat(Encoding.ASCII.GetBytes(Serial)).ToArray());
                    case 8:
                        Current.ActiveProfile = (byte)value;
                        break;
                    case 9:
                        while (Current.Profiles.Count < value)
                        {
                            Current.Profiles.Add(new byte[ProfileSize]);
                        }
                        Current.Profiles.RemoveRange(value, Current.Profiles.Count - value);
                        break;
                    case 10:
                        Current.DefaultProfile = (byte)value;
                        break;
                    case 11:
                        _registersToRead = Enumerable.Range(0, RegisterCount).Select(i => BitConverter.ToUInt16(packet, 4 + i * 2)).ToArray();
                        _challenge = (uint)_random.Next(1, int.MaxValue);
                        return null;
                    case 12:
                        return RegisterReply();
                    case 14:
                        SetRegister(BitConverter.ToUInt16(packet, 4), BitConverter.ToInt32(packet, 20));
                        return null;
                    case 15:
                        return Report(Incoming, 16, 1, 0, ProfileSize, 0, 25, 0);
                    case 17:
                        return SetLedSequence(packet);
                    case 18:
                        return value < Current.Profiles.Count ? Report(Incoming, new byte[] { 19, (byte)value }.Concat(Current.Profiles[value]).ToArray()) : null;
                    case 20:
                        while (Current.Profiles.Count <= packet[2])
                        {
                            Current.Profiles.Add(new byte[ProfileSize]);
                        }
                        Current.Profiles[packet[2]] = packet.Skip(3).Take(ProfileSize).ToArray();
                        break;
                    case 21:
                        Current.HardwareSettings.TryGetValue(value, out int setting);
                        return Report(Incoming, new byte[] { 22, 0, 0 }.Concat(BitConverter.GetBytes(value)).Concat(new byte[14]).Concat(BitConverter.GetBytes(setting)).ToArray());
                    case 23:
                        Current.HardwareSettings[BitConverter.ToUInt16(packet, 4)] = BitConverter.ToInt32(packet, 20);
                        break;
                    case 24:
                        BaseColor = new[] { (byte)(value >> 8), (byte)value, (byte)value2 };
                        return null;
                    case 25:
                        return Report(Incoming, new byte[] { 26 }.Concat(BaseColor).ToArray());
                    default:
                        return null;
                }
                StatusBits |= UnsavedBit;
                return null;
            }
        }

        private byte[] StatusReply()
        {
            var reply = new List<byte> { 5, SystemStatus };
            reply.AddRange(BitConverter.GetBytes((ushort)Current.Profiles.Count));
            reply.Add(DefaultProfilesCount);
            reply.AddRange(BitConverter.GetBytes((ushort)Current.DefaultProfile));
            reply.Add(Current.ActiveProfile);
            reply.AddRange(new[] { StatusBits, 0u, 0u, 0u, 0u, 0u }.SelectMany(BitConverter.GetBytes));
            reply.AddRange(new[] { Angle, (short)X, Torque }.SelectMany(BitConverter.GetBytes));
            return Report(Incoming, reply.ToArray());
        }

        /// <summary>The registers asked for, echoed with their values; the torque-control register reads as a fresh challenge.</summary>
        private byte[] RegisterReply()
        {
            var values = _registersToRead.Select(address => address == HighTorqueRegister ? (int)_challenge : Registers.TryGetValue(address, out int v) ? v : 0);
            return Report(Incoming, new byte[] { 13, 107, 0 }.Concat(_registersToRead.SelectMany(BitConverter.GetBytes)).Concat(values.SelectMany(BitConverter.GetBytes)).ToArray());
        }

        /// <summary>Writing 0 to the torque-control register leaves high torque; the challenge's answer enters it.</summary>
        private void SetRegister(ushort address, int value)
        {
            if (address != HighTorqueRegister)
            {
                Registers[address] = value;
                return;
            }
            bool on = value != 0 && _challenge != 0 && (uint)value == ChallengeAnswer(_challenge);
            _challenge = 0;
            Registers[address] = on ? 1 : 0;
            StatusBits = on ? StatusBits | HighTorqueBit : StatusBits & ~HighTorqueBit;
        }

        /// <summary>Colours from 8-bit (value 2) or RGB555 (value 3) sequences; the last one shows the frame and is answered with the status.</summary>
        private byte[] SetLedSequence(byte[] packet)
        {
            int slot = packet[3] * 26 + packet[4];
            for (int i = 0; i < packet[5]; i++, slot++)
            {
                byte[] led = StripColors[slot / 26 % 3][slot % 26];
                if (packet[2] == 3)
                {
                    ushort color = BitConverter.ToUInt16(packet, 7 + i * 2);
                    led[0] = (byte)((color >> 10 & 31) << 3);
                    led[1] = (byte)((color >> 5 & 31) << 3);
                    led[2] = (byte)((color & 31) << 3);
                }
                else
                {
                    Array.Copy(packet, 7 + i * 3, led, 0, 3);
                }
            }
            if (packet[6] != 1)
            {
                return null;
            }
            LedFramesShown++;
            return StatusReply();
        }

        private static uint ChallengeAnswer(uint c)
        {
            c = (c ^ 0x087E95D6u) ^ (c * 0x5CB6u) ^ ((c * 0x2174u + 0x4062u) ^ 0x0123ACD4u) ^ ((c * 0x7u) << 14);
            c = (c ^ 0x61F337A7u) ^ (c * 0x30Eu) ^ ((c * 0x2be2u + 0x114Bu) ^ 0x082D5F6Eu) ^ ((c * 0x8u) << 15);
            return (c == 0 ? 1 : c) & 0x1FFFFFFF;
        }

        protected override byte[] GamepadReport(int collection)
        {
            lock (this)
            {
                return Report(JoystickReportId, BitConverter.GetBytes(X).Concat(BitConverter.GetBytes(Buttons)).ToArray());
            }
        }
    }
}
