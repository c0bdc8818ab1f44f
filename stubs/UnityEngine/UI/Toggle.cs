// Stand-in for Unity's UI (UnityEngine.UI): a toggle holds its on/off state and raises
// onValueChanged when it changes; nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Behaviour
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool interactable { get; set; } = true;

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (value == _isOn)
                {
                    return;
                }
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            _isOn = value;
        }
    }
}
