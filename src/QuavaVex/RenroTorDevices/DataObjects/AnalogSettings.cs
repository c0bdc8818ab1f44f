using System.Linq;
using QuavaVex.RenroTorDevices.Devices;

namespace QuavaVex.RenroTorDevices.DataObjects
{
    /// <summary>
    /// The analog pins of a pedal set, indexed by PedalPin.
    /// </summary>
    public class AnalogSettings
    {
        public readonly AnalogPin[] AnalogPins;
        public readonly RenroTorDevice Device;

        public AnalogSettings(int numberOfPins, RenroTorDevice device)
        {
            Device = device;
            AnalogPins = Enumerable.Range(0, numberOfPins).Select(pin => new AnalogPin(pin)).ToArray();
        }
    }
}
