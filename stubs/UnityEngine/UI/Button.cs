// Stand-in for Unity's UI (UnityEngine.UI): a button holds its state and raises onClick; nothing
// is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public bool interactable { get; set; } = true;
        public Image image { get; set; }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
