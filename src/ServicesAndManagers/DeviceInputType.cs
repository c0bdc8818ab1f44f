namespace ServicesAndManagers
{
    /// <summary>A device input a display element can follow; each name starts with its device type.</summary>
    public enum DeviceInputType
    {
        PedalThrottle,
        PedalBrake,
        PedalClutch,
        WheelbaseAngle,
        WheelbaseTorque,
        SteeringWheelButton,
        SteeringWheelClutch,
        SteeringWheelRockerSwitch,
        SteeringWheelThumbEncoder,
        SteeringWheelKinkySwitch,
        SteeringWheelRotary
    }
}
