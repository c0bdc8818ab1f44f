namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// A clutch paddle: an analog axis, or a button in Button mode, with its bite point in percent.
    /// </summary>
    public class ClutchPaddle
    {
        public enum WheelPaddleMode : byte
        {
            Analog,
            Button,
            BitePoint
        }

        public bool buttonPressed;
        public ushort hidValue;

        public ConnectionState ConnectionState { get; set; } = ConnectionState.Connected;
        public WheelPaddleMode Mode { get; private set; }
        public byte BitePoint { get; private set; }

        /// <summary>Returns whether the button state changed.</summary>
        public bool SetButtonPressed(bool pressed)
        {
            bool changed = buttonPressed != pressed;
            buttonPressed = pressed;
            return changed;
        }

        public void SetMode(WheelPaddleMode mode)
        {
            Mode = mode;
        }

        public void SetBitePoint(byte bitePoint)
        {
            BitePoint = bitePoint;
        }
    }
}
