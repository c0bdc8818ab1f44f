/*
 * Keeps one object per wheel control and updates them from decoded gamepad bits. Each setter
 * writes the new values and reports whether any of them differed, combining the results of the
 * private Set helper. A kinky switch's directions come from two sources, its own direction bits
 * and a hat value. Both are stored per switch, so an update to either recomputes all four
 * directions from both. The getters hand out the live arrays, so callers see later updates.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaVex.RenroTorDevices.Devices;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The latest state of every control of a wheel, as its gamepad reports decode. Each setter
    /// returns whether it changed anything.
    /// </summary>
    public class SteeringWheelInputHolder
    {
        private readonly PushButton[] _buttons;
        private readonly RockerSwitch[] _rockerSwitches;
        private readonly AbsoluteEncoder[] _absoluteEncoders;
        private readonly IncrementalEncoder[] _incrementalEncoders;
        private readonly KinkySwitch[] _kinkySwitches;
        private readonly ClutchPaddle[] _clutchPaddles;
        private readonly bool[][] _kinkySwitchDirectionBits;
        private readonly HatSwitchInput[] _kinkySwitchHats;

        /// <summary>The last report of each gamepad collection.</summary>
        public readonly byte[][] latestPackets = new byte[3][];

        /// <summary>
        /// Counts default to 16 buttons, 2 rockers, 3 rotary switches, 6 thumb encoders, 2 kinky
        /// switches and 2 clutch paddles. Each kinky switch starts with four cleared direction bits
        /// and a centred hat.
        /// </summary>
        public SteeringWheelInputHolder(RenroTorDevice device, int buttons = 16, int rockerSwitches = 2, int absoluteEncoders = 3,
            int incrementalEncoders = 6, int kinkySwitches = 2, int clutchPaddles = 2)
        {
            Device = device;
            _buttons = Create<PushButton>(buttons);
            _rockerSwitches = Create<RockerSwitch>(rockerSwitches);
            _absoluteEncoders = Create<AbsoluteEncoder>(absoluteEncoders);
            _incrementalEncoders = Create<IncrementalEncoder>(incrementalEncoders);
            _kinkySwitches = Create<KinkySwitch>(kinkySwitches);
            _clutchPaddles = Create<ClutchPaddle>(clutchPaddles);
            _kinkySwitchDirectionBits = Enumerable.Range(0, kinkySwitches).Select(i => new bool[4]).ToArray();
            _kinkySwitchHats = Enumerable.Repeat(HatSwitchInput.Centered, kinkySwitches).ToArray();
        }

        /// <summary>The wheel whose controls these are.</summary>
        public RenroTorDevice Device { get; }

        /// <summary>
        /// Builds count distinct instances rather than one shared one; a count of 0 gives an empty
        /// array.
        /// </summary>
        private static T[] Create<T>(int count) where T : new()
        {
            return Enumerable.Range(0, count).Select(i => new T()).ToArray();
        }

        /// <summary>
        /// Returns the array itself, not a copy, so changes made through it reach the holder.
        /// </summary>
        public PushButton[] GetButtons() => _buttons;
        public RockerSwitch[] GetRockerSwitches() => _rockerSwitches;
        public AbsoluteEncoder[] GetAbsoluteEncoders() => _absoluteEncoders;
        public IncrementalEncoder[] GetIncrementalEncoders() => _incrementalEncoders;
        public KinkySwitch[] GetKinkySwitches() => _kinkySwitches;
        public ClutchPaddle[] GetClutchPaddles() => _clutchPaddles;

        public bool SetRangeOfButtons(bool[] pressed, int firstButton)
        {
            bool changed = false;
            for (int i = 0; i < pressed.Length; i++)
            {
                // Bit i goes to button firstButton + i, so firstButton + pressed.Length past the
                // button count throws IndexOutOfRangeException. The |= operator still writes every
                // button after a change is found.
                changed |= Set(ref _buttons[firstButton + i].Pressed, pressed[i]);
            }
            return changed;
        }

        /// <summary>Minus side first, then plus.</summary>
        public bool SetRockerSwitchInput(int index, bool[] sides)
        {
            // The non-short-circuit | writes both sides even when the minus side already changed.
            return Set(ref _rockerSwitches[index].pressedMinus, sides[0]) | Set(ref _rockerSwitches[index].pressedPlus, sides[1]);
        }

        public bool SetClutchValue(int index, ushort value)
        {
            bool changed = _clutchPaddles[index].hidValue != value;
            _clutchPaddles[index].hidValue = value;
            return changed;
        }

        /// <summary>Minus pulse first, then plus.</summary>
        public bool SetIncrementalEncoderValues(int index, bool[] pulses)
        {
            return Set(ref _incrementalEncoders[index].pulsedMinus, pulses[0]) | Set(ref _incrementalEncoders[index].pulsedPlus, pulses[1]);
        }

        /// <summary>The set position bit gives the position; the two flags are the minus and plus pulses.</summary>
        public bool SetAbsoluteEncoderValues(int index, bool[] positions, bool pulseMinus, bool pulsePlus, bool anyPositionSet)
        {
            AbsoluteEncoder encoder = _absoluteEncoders[index];
            // IndexOf takes the first true bit, so bits 3 and 5 set yield position 3. With
            // anyPositionSet false, or with no bit set, the position becomes -1, meaning none.
            int position = anyPositionSet ? System.Array.IndexOf(positions, true) : -1;
            bool changed = encoder.position != position;
            encoder.position = position;
            return changed | Set(ref encoder.pulsedMinus, pulseMinus) | Set(ref encoder.pulsedPlus, pulsePlus);
        }

        /// <summary>
        /// The bits in order: pushed in, up, down, left, right, minus pulse, plus pulse. A switch
        /// with a hat also takes its directions from the hat.
        /// </summary>
        public bool SetKinkySwitchValues(int index, List<bool> bits)
        {
            KinkySwitch kinkySwitch = _kinkySwitches[index];
            // Keeps bits 1 to 4 (up, down, left, right) so a later hat update can merge with them.
            // The list needs at least seven entries because bits[6] is read.
            _kinkySwitchDirectionBits[index] = bits.Skip(1).Take(4).ToArray();
            return Set(ref kinkySwitch.pushedIn, bits[0]) | Set(ref kinkySwitch.pulsedMinus, bits[5]) | Set(ref kinkySwitch.pulsedPlus, bits[6])
                   | ApplyKinkySwitchDirections(index);
        }

        /// <summary>A diagonal presses both of its directions; 8 and above is centred.</summary>
        public bool SetKinkySwitchHatSwitchInput(int index, HatSwitchInput hat)
        {
            // Stores the hat before recomputing, so a later SetKinkySwitchValues call still merges
            // it.
            _kinkySwitchHats[index] = hat;
            return ApplyKinkySwitchDirections(index);
        }

        private bool ApplyKinkySwitchDirections(int index)
        {
            KinkySwitch kinkySwitch = _kinkySwitches[index];
            bool[] bits = _kinkySwitchDirectionBits[index];
            HatSwitchInput hat = _kinkySwitchHats[index];
            // Values 8 and above count as centred and press no direction.
            bool centred = hat >= HatSwitchInput.Centered;
            // With hat DownLeft (5), down (3 to 5) and left (5 to 7) are pressed, while up needs
            // 0, 1 or 7 and right needs 1 to 3. A direction bit from the switch presses its side
            // whatever the hat says.
            return Set(ref kinkySwitch.up, bits[0] || !centred && (hat == HatSwitchInput.UpLeft || hat <= HatSwitchInput.UpRight))
                   | Set(ref kinkySwitch.down, bits[1] || !centred && hat >= HatSwitchInput.DownRight && hat <= HatSwitchInput.DownLeft)
                   | Set(ref kinkySwitch.left, bits[2] || !centred && hat >= HatSwitchInput.DownLeft && hat <= HatSwitchInput.UpLeft)
                   | Set(ref kinkySwitch.right, bits[3] || !centred && hat >= HatSwitchInput.UpRight && hat <= HatSwitchInput.DownRight);
        }

        /// <summary>
        /// Writes the value unconditionally and returns whether the old value differed.
        /// </summary>
        private static bool Set(ref bool field, bool value)
        {
            bool changed = field != value;
            field = value;
            return changed;
        }
    }
}
