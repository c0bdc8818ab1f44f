// Stand-in for Unity's Input System package (UnityEngine.InputSystem): the keyboard, always
// present. Its keys are never pressed unless a host presses them.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl leftCtrlKey { get; } = new KeyControl();
        public KeyControl leftAltKey { get; } = new KeyControl();
        public KeyControl cKey { get; } = new KeyControl();
    }
}
