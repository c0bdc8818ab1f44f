using System.Linq;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// A fixed set of a wheel's LEDs of one kind. Leds is the same array for the group's life;
    /// its elements may be replaced.
    /// </summary>
    public abstract class SteeringWheelLedGroup<T> where T : class, ISteeringWheelLed, new()
    {
        protected SteeringWheelLedGroup(int ledCount)
        {
            Leds = Enumerable.Range(0, ledCount).Select(index => new T()).ToArray();
        }

        public T[] Leds { get; }
        public int LedCount => Leds.Length;
    }
}
