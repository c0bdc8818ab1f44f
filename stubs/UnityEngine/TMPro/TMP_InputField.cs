// Stand-in for TextMesh Pro (TMPro): an input field holds the text typed into it and raises
// onSubmit when the user submits it (Enter); nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_InputField : Behaviour
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text { get; set; } = "";
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
    }
}
