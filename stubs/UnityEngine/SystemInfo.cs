// Stand-in for the engine's device information (UnityEngine.Device.SystemInfo).
namespace UnityEngine.Device
{
    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Engine stand-in (no graphics device)";
    }
}
