/// <summary>The cameras that render the device LEDs.</summary>
public enum CameraRendererCameraIdentifier
{
    RTTPedals,
    RTTWheel,
    RTTWheelbaseTop,
    RTTWheelbaseLeft,
    RTTWheelbaseRight
}
