// Stand-in for Unity's UI (UnityEngine.UI): a slider holds its value within its range and raises
// onValueChanged; nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _value;

        /// <summary>
        /// Setting minValue or maxValue here leaves value unclamped, unlike Unity, which clamps it
        /// to the new range.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => _value;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == _value)
                {
                    return;
                }
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            _value = Mathf.Clamp(input, minValue, maxValue);
        }
    }
}
