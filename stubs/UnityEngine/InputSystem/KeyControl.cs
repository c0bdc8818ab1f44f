// Stand-in for Unity's Input System package (UnityEngine.InputSystem.Controls): a key's state.
// A host presses and releases it by setting isPressed; like input events in Unity, a press set
// during a frame or between frames shows in wasPressedThisFrame on the next frame.
namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        private bool _isPressed;
        private int _pressFrame = -1;

        public bool isPressed
        {
            get => _isPressed;
            set
            {
                if (value && !_isPressed)
                {
                    _pressFrame = Time.frameCount + 1;
                }
                _isPressed = value;
            }
        }

        public bool wasPressedThisFrame => _isPressed && _pressFrame == Time.frameCount;
    }
}
