// Stand-in for TextMesh Pro (TMPro): a dropdown holds its options and selected index and raises
// onValueChanged; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_Dropdown : Behaviour
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int _value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => _value;
            set
            {
                int clamped = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (clamped == _value)
                {
                    return;
                }
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            _value = Mathf.Clamp(input, 0, Math.Max(0, options.Count - 1));
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        public void AddOptions(List<string> texts)
        {
            texts.ForEach(text => options.Add(new OptionData(text)));
        }
    }
}
