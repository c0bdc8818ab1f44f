// Stand-in for the hardware: a simulated pedal set (Forte, Forte S, Invicta or Invicta S). It
// keeps what the app sets, answers what it asks, and turns the raw sensor inputs that a caller
// moves into calibrated, deadzone and response-curve outputs. The command bytes are the app's
// (DeviceCollection, SubFunctions, RenroTorDeviceCollection, RenroTorDeviceSubCommand,
// PedalsApplicationSettings, RenroTorDeviceCommand).
using System;
using System.Linq;
using System.Text;

namespace SimulatedHardware
{
    public class SimulatedPedal : SimulatedHidDevice
    {
        public enum Model
        {
            Forte,
            ForteS,
            Invicta,
            InvictaS
        }

        private const byte General = 2, Advanced = 3, GroupFirmware = 0x01, GroupPedal = 0x02, GetGameProfileId = 0x01, SetGameProfileId = 0x02;
        private const int Pins = 3, LedCount = 33;

        public readonly Model PedalModel;
        public string Serial = "RT00000001";
        public Version Firmware = new Version(2, 1, 0);
        public Version Bootloader = new Version(1, 1, 0);
        public byte HardwareId;
        public readonly ushort[] CalibrationMax = Enumerable.Repeat((ushort)60000, Pins).ToArray();
        public readonly ushort[] CalibrationMin = Enumerable.Repeat((ushort)2000, Pins).ToArray();
        public readonly ushort[] DeadzoneMaxPercent = new ushort[Pins];
        public readonly ushort[] DeadzoneMinPercent = new ushort[Pins];
        public readonly ushort[][] ResponseCurves = Enumerable.Range(0, Pins).Select(pin => LinearCurve()).ToArray();
        public readonly bool[] ResponseCurveActive = new bool[Pins];
        public readonly int[] AnalogModes = new int[Pins];
        public byte AnalogSensitivity;
        /// <summary>The raw sensor reading of each pin, 0..65535; move a pedal by setting it.</summary>
        public readonly ushort[] RawInputs = new ushort[Pins];
        public bool ClutchConnected = true;
        public byte[] Rgb = new byte[3];
        public readonly byte[][] LedColors = Enumerable.Range(0, LedCount).Select(led => new byte[3]).ToArray();
        public int SaveCount;
        public int RebootCount;
        public bool InBootloader;
        /// <summary>Without it the pedal's bootloader is the chip's own DFU, which first takes the second stage at 0x08008000.</summary>
        public bool SecondStageBootloader = true;
        public Guid GameProfileId = Guid.Empty;
        public bool Abs;
        public byte OverriddenMask;
        public readonly byte[] Overrides = new byte[3];
        public byte LedLayout = 2;

        public SimulatedPedal(Model model) : base(HidId(model), 2, 1)
        {
            PedalModel = model;
            HardwareId = (byte)(model + 1);
        }

        private static string HidId(Model model)
        {
            string[] pids = { "f101", "f105", "f100", "f104" };
            return $"vid_2433&pid_{pids[(int)model]}&rev_0200";
        }

        private static ushort[] LinearCurve()
        {
            return Enumerable.Range(0, 101).Select(point => (ushort)Math.Round(point * 65535 / 100.0)).ToArray();
        }

        protected override byte[] HandleCommand(byte[] packet)
        {
            lock (this)
            {
                return packet[0] == Advanced ? HandleAdvanced(packet) : packet[0] == General ? HandleGeneral(packet) : null;
            }
        }

        private byte[] HandleAdvanced(byte[] packet)
        {
            if (packet[1] == GroupFirmware)
            {
                return Report(Advanced, GroupFirmware, (byte)Firmware.Major, (byte)Firmware.Minor, (byte)Firmware.Build,
                    (byte)Bootloader.Major, (byte)Bootloader.Minor, (byte)Bootloader.Build);
            }
            if (packet[1] == GroupPedal && packet[2] == SetGameProfileId)
            {
                GameProfileId = new Guid(packet.Skip(3).Take(16).ToArray());
            }
            return packet[1] == GroupPedal ? Report(Advanced, GameProfileId.ToByteArray()) : null;
        }

        private void Flashed(ulong address, byte[] image)
        {
            if (address == 0x08008000)
            {
                SecondStageBootloader = true;
                SimulatedDevices.EnterDfu(this, 0x2433, 0xDF12, Flashed);
                return;
            }
            Firmware = ImageVersion(image);
            InBootloader = false;
            SimulatedDevices.Plug(this);
        }

        private byte[] HandleGeneral(byte[] packet)
        {
            int pin = packet[2] % Pins;
            ushort value = BigEndian(packet, 3);
            switch (packet[1])
            {
                case 0x04:
                    InBootloader = true;
                    SimulatedDevices.EnterDfu(this, SecondStageBootloader ? 0x2433 : 0x0483, SecondStageBootloader ? 0xDF12 : 0xDF11, Flashed);
                    return null;
                case 0x10:
                    return Report(General, (byte)AnalogModes[pin]);
                case 0x11:
                    AnalogModes[pin] = value;
                    return null;
                case 0x12:
                    AnalogSensitivity = (byte)value;
                    return null;
                case 0x20:
                    return Report(General, BigEndian(CalibrationMax[pin]));
                case 0x21:
                    return Report(General, BigEndian(CalibrationMin[pin]));
                case 0x22:
                    CalibrationMax[pin] = value;
                    return null;
                case 0x23:
                    CalibrationMin[pin] = value;
                    return null;
                case 0x24:
                    return Report(General, BigEndian(DeadzoneMaxPercent[pin]));
                case 0x25:
                    return Report(General, BigEndian(DeadzoneMinPercent[pin]));
                case 0x26:
                    DeadzoneMaxPercent[pin] = value;
                    return null;
                case 0x27:
                    DeadzoneMinPercent[pin] = value;
                    return null;
                case 0x28:
                    return Report(General, BigEndian(CalibrationMax[pin], CalibrationMin[pin], DeadzoneMaxPercent[pin], DeadzoneMinPercent[pin])
                        .Concat(new[] { (byte)(ResponseCurveActive[pin] ? 1 : 0) }).ToArray());
                case 0x29:
                    CalibrationMax[pin] = value;
                    CalibrationMin[pin] = BigEndian(packet, 5);
                    DeadzoneMaxPercent[pin] = BigEndian(packet, 7);
                    DeadzoneMinPercent[pin] = BigEndian(packet, 9);
                    ResponseCurveActive[pin] = BigEndian(packet, 11) != 0;
                    return null;
                case 0x30:
                    return Report(General, BigEndian(ResponseCurves[pin].Skip(packet[3]).Take(packet[4]).ToArray()));
                case 0x31:
                    for (int i = 0; i < packet[4]; i++)
                    {
                        ResponseCurves[pin][packet[3] + i] = BigEndian(packet, 5 + i * 2);
                    }
                    return null;
                case 0x32:
                    ResponseCurves[pin][value] = (ushort)(BigEndian(packet, 5) * 65535 / 100);
                    return null;
                case 0x33:
                    return Report(General, (byte)(ResponseCurveActive[pin] ? 1 : 0));
                case 0x34:
                    ResponseCurveActive[pin] = value != 0;
                    return null;
                case 0x40:
                    return Report(General, AnalogInputs());
                case 0x41:
                    return Report(General, (byte)(ClutchConnected ? 1 : 0));
                case 0x50:
                    Rgb = packet.Skip(2).Take(3).ToArray();
                    return Report(General, Rgb);
                case 0x51:
                    return Report(General, Rgb.Concat(new byte[] { 255 }).ToArray());
                case 0x53:
                    int offset = packet[3] << 8 | packet[4];
                    for (int i = 0; i < packet[2] && offset + i < LedCount; i++)
                    {
                        LedColors[offset + i] = packet.Skip(5 + i * 3).Take(3).ToArray();
                    }
                    return null;
                case 0x60:
                    SaveCount++;
                    return null;
                case 0x61:
                    SetFactoryDefaults(packet[2]);
                    RebootCount += packet[3] == 1 && packet[4] == 255 ? 1 : 0;
                    return null;
                case 0x62:
                    return Report(General, 0x62, HardwareId);
                case 0x63:
                    Serial = Encoding.ASCII.GetString(packet, 2, 10);
                    return Report(General, Encoding.ASCII.GetBytes(Serial));
                case 0x64:
                    return Report(General, Encoding.ASCII.GetBytes(Serial));
                case 0x65:
                    RebootCount++;
                    return null;
                case 0x70:
                    SetOverride(packet[2], packet[3], packet[4] != 0);
                    return Report(General, packet.Skip(1).Take(4).ToArray());
                case 0x71:
                    return Report(General, 0x71, OverriddenMask, Overrides[0], Overrides[1], Overrides[2]);
                case 0x72:
                    return Report(General, 0x72, HardwareId, LedLayout, (byte)(ClutchConnected ? 1 : 0));
                case 0x80:
                    Abs = packet[2] != 0;
                    return Report(General, 0x80, (byte)(Abs ? 1 : 0));
                case 0x81:
                    return Report(General, 0x81, (byte)(Abs ? 1 : 0));
                default:
                    return null;
            }
        }

        private void SetFactoryDefaults(byte hardwareId)
        {
            HardwareId = hardwareId;
            for (int pin = 0; pin < Pins; pin++)
            {
                CalibrationMax[pin] = 60000;
                CalibrationMin[pin] = 2000;
                DeadzoneMaxPercent[pin] = DeadzoneMinPercent[pin] = 0;
                ResponseCurves[pin] = LinearCurve();
                ResponseCurveActive[pin] = false;
            }
        }

        /// <summary>Value 255 clears the override; a boolean override stores any other value as 1.</summary>
        private void SetOverride(byte property, byte value, bool boolean)
        {
            if (value == 255)
            {
                OverriddenMask &= (byte)~(1 << property);
                return;
            }
            Overrides[property] = boolean && value != 0 ? (byte)1 : value;
            OverriddenMask |= (byte)(1 << property);
        }

        /// <summary>Per pin, big-endian: raw from byte 2, calibrated from 8, deadzone from 14, curve from 20, linearized from 26.</summary>
        private byte[] AnalogInputs()
        {
            var stages = new ushort[5, Pins];
            for (int pin = 0; pin < Pins; pin++)
            {
                double span = Math.Max(1, CalibrationMax[pin] - CalibrationMin[pin]);
                double calibrated = Math.Max(0, Math.Min(1, (RawInputs[pin] - CalibrationMin[pin]) / span));
                double low = DeadzoneMinPercent[pin] / 100.0, high = 1 - DeadzoneMaxPercent[pin] / 100.0;
                double deadzone = high <= low ? 0 : Math.Max(0, Math.Min(1, (calibrated - low) / (high - low)));
                stages[0, pin] = RawInputs[pin];
                stages[1, pin] = (ushort)(calibrated * 65535);
                stages[2, pin] = (ushort)(deadzone * 65535);
                stages[3, pin] = CurveOutput(ResponseCurves[pin], deadzone * 100);
                stages[4, pin] = stages[1, pin];
            }
            return Enumerable.Range(0, 5).SelectMany(stage => BigEndian(Enumerable.Range(0, Pins).Select(pin => stages[stage, pin]).ToArray())).ToArray();
        }

        /// <summary>The curve's output at the input percent, between its points 1..100 (point 0 outputs 0).</summary>
        private static ushort CurveOutput(ushort[] curve, double percent)
        {
            int below = (int)Math.Floor(percent);
            if (below >= 100)
            {
                return curve[100];
            }
            double from = below == 0 ? 0 : curve[below];
            return (ushort)(from + (curve[below + 1] - from) * (percent - below));
        }

        /// <summary>Report id 1, then throttle, brake and clutch as games see them, little-endian.</summary>
        protected override byte[] GamepadReport(int collection)
        {
            lock (this)
            {
                byte[] inputs = AnalogInputs();
                return Report(1, Enumerable.Range(0, Pins).SelectMany(pin =>
                {
                    int stage = ResponseCurveActive[pin] ? 18 : 12;
                    return new[] { inputs[stage + pin * 2 + 1], inputs[stage + pin * 2] };
                }).ToArray());
            }
        }
    }
}
