/*
 * Holds an LED's two colours for a profile file; the copying constructor builds new LedColor
 * objects, so the pair doesn't share them with the LEDs it was taken from.
 */
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;

namespace Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel
{
    /// <summary>An LED's colours while active and while not.</summary>
    public class LedColorPairXML
    {
        public LedColor activeColor = new LedColor();
        public LedColor inactiveColor = new LedColor();

        public LedColorPairXML()
        {
        }

        /// <summary>
        /// Reads the color of both arguments, so neither may be null.
        /// </summary>
        public LedColorPairXML(LedColor activeColor, LedColor inactiveColor)
        {
            this.activeColor = new LedColor(activeColor.color);
            this.inactiveColor = new LedColor(inactiveColor.color);
        }
    }
}
