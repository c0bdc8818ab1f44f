// Stand-in for the Unity engine: the screen, the mouse and physics of a player with no window,
// no pointer device and no colliders. The host may set the screen size and the mouse; a button's
// press and release count in the frame that first sees them, as Unity samples input per frame.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        /// <summary>The mouse buttons the host holds down: 0 left, 1 right, 2 middle.</summary>
        public static bool[] mouseButtonsHeld { get; } = new bool[3];

        private static readonly bool[] HeldLastFrame = new bool[3];
        private static readonly bool[] Down = new bool[3];
        private static readonly bool[] Up = new bool[3];

        public static bool GetMouseButton(int button) => mouseButtonsHeld[button];
        public static bool GetMouseButtonDown(int button) => Down[button];
        public static bool GetMouseButtonUp(int button) => Up[button];

        /// <summary>Run by the frame loop at the start of each frame.</summary>
        internal static void BeginFrame()
        {
            for (int button = 0; button < 3; button++)
            {
                Down[button] = mouseButtonsHeld[button] && !HeldLastFrame[button];
                Up[button] = !mouseButtonsHeld[button] && HeldLastFrame[button];
                HeldLastFrame[button] = mouseButtonsHeld[button];
            }
        }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>The stand-in has no colliders, so nothing is ever hit.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            hitInfo = default;
            return false;
        }
    }
}
