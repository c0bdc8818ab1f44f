// Stand-in for the hardware: a simulated Forte Formula steering wheel. It keeps what the app sets
// (HID descriptor, modes, clutch settings, LED state, rainbow and LED colours, serial, hardware
// id), answers what the app asks, and sends gamepad reports of the controls a caller sets. The
// command bytes are the app's (SteeringWheelCommunicationService, RenroTorDeviceCollection).
using System;
using System.Linq;
using System.Text;

namespace SimulatedHardware
{
    public class SimulatedSteeringWheel : SimulatedHidDevice
    {
        private const byte General = 2, Advanced = 3, GroupFirmware = 0x01, LedGroup = 0x52;
        private const int LedCount = 37;

        public string Serial = "RW00000001";
        public Version Firmware = new Version(2, 3, 0);
        public Version Bootloader = new Version(1, 0, 4);
        public byte HardwareId = 1;
        /// <summary>0: one gamepad, 1: three gamepads.</summary>
        public byte HidDescriptorType = 1;
        public byte LedOverallState = 3;
        public readonly byte[] ClutchConnection = { 1, 1 };
        public readonly byte[][] ClutchSettings = { new byte[3], new byte[3] };
        public readonly byte[] RotaryModes = new byte[3];
        public readonly byte[] PushButtonModes = new byte[12];
        public readonly byte[] RockerSwitchModes = new byte[2];
        public byte[] RainbowSettings = new byte[0];
        public readonly byte[][] LedColors = Enumerable.Range(0, LedCount).Select(led => new byte[3]).ToArray();
        public int RebootCount;
        public bool InBootloader;
        /// <summary>The controls as the gamepad reports carry them: per collection's bitfield, the clutch axes and the hat.</summary>
        public uint Buttons1, Buttons2, Buttons3;
        public ushort ClutchLeft, ClutchRight;
        public byte Hats = 8;

        public SimulatedSteeringWheel() : base("vid_2433&pid_a101&rev_0100", 2, 1, 3, 4)
        {
        }

        protected override byte[] HandleCommand(byte[] packet)
        {
            lock (this)
            {
                if (packet[0] == Advanced && packet[1] == GroupFirmware)
                {
                    return Report(Advanced, GroupFirmware, (byte)Firmware.Major, (byte)Firmware.Minor, (byte)Firmware.Build,
                        (byte)Bootloader.Major, (byte)Bootloader.Minor, (byte)Bootloader.Build);
                }
                return packet[0] == General ? HandleGeneral(packet) : null;
            }
        }

        private byte[] HandleGeneral(byte[] packet)
        {
            switch (packet[1])
            {
                case 0x04:
                    InBootloader = true;
                    SimulatedDevices.EnterDfu(this, 0x2433, 0xB301, (address, image) =>
                    {
                        Firmware = ImageVersion(image);
                        InBootloader = false;
                        SimulatedDevices.Plug(this);
                    });
                    return null;
                case 0x10:
                    return Report(General, LedOverallState, ClutchConnection[0], ClutchConnection[1]);
                case 0x11:
                    return Report(General, HidDescriptorType);
                case 0x12:
                    HidDescriptorType = packet[2];
                    return null;
                case 0x20:
                    RotaryModes[packet[2] % 3] = packet[3];
                    return null;
                case 0x21:
                    ClutchSettings[packet[2] % 2] = packet.Skip(3).Take(3).ToArray();
                    return null;
                case 0x22:
                    PushButtonModes[packet[2] % 12] = packet[3];
                    return null;
                case 0x23:
                    RockerSwitchModes[packet[2] % 2] = packet[3];
                    return null;
                case LedGroup:
                    return HandleLed(packet);
                case 0x61:
                    HardwareId = packet[2];
                    RebootCount += packet[3] == 1 && packet[4] == 255 ? 1 : 0;
                    return null;
                case 0x63:
                    Serial = Encoding.ASCII.GetString(packet, 2, 10);
                    return Report(General, Encoding.ASCII.GetBytes(Serial));
                case 0x64:
                    return Report(General, Encoding.ASCII.GetBytes(Serial));
                case 0x65:
                    RebootCount++;
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>LED command 1: rainbow settings (answered); 2: overall state; 3: colours from an offset.</summary>
        private byte[] HandleLed(byte[] packet)
        {
            switch (packet[2])
            {
                case 1:
                    RainbowSettings = packet.Take(10).ToArray();
                    return Report(General, 1);
                case 2:
                    LedOverallState = packet[3];
                    return null;
                case 3:
                    int offset = packet[4] << 8 | packet[5];
                    for (int i = 0; i < packet[3] && offset + i < LedCount; i++)
                    {
                        LedColors[offset + i] = packet.Skip(6 + i * 3).Take(3).ToArray();
                    }
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// With one gamepad, collection 1 carries everything; otherwise collection 1 has buttons
        /// and clutch axes (report id 1), collection 3 rotary switches (id 3) and collection 4 kinky
        /// switches and hat (id 4). Values are little-endian.
        /// </summary>
        protected override byte[] GamepadReport(int collection)
        {
            lock (this)
            {
                byte[] clutches = BitConverter.GetBytes(ClutchLeft).Concat(BitConverter.GetBytes(ClutchRight)).ToArray();
                if (HidDescriptorType == 0)
                {
                    return collection == 1
                        ? Report(1, BitConverter.GetBytes(Buttons1).Concat(clutches).Concat(BitConverter.GetBytes(Buttons2)).Concat(BitConverter.GetBytes(Buttons3)).Concat(new[] { Hats }).ToArray())
                        : null;
                }
                switch (collection)
                {
                    case 1:
                        return Report(1, BitConverter.GetBytes(Buttons1).Concat(clutches).ToArray());
                    case 3:
                        return Report(3, BitConverter.GetBytes(Buttons2));
                    default:
                        return Report(4, BitConverter.GetBytes(Buttons3).Concat(new[] { Hats }).ToArray());
                }
            }
        }
    }
}
