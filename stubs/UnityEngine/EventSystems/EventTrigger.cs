// Stand-in for Unity's UI event system (UnityEngine.EventSystems): an event trigger holds entries,
// each a pointer event with its callback, and raises the entries of an event when the event
// system (the host) sends that pointer event to its object.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerDown = 2,
        PointerUp = 3,
        Drag = 5
    }

    public class EventTrigger : MonoBehaviour, IPointerUpHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerDown, eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerUp, eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            Execute(EventTriggerType.Drag, eventData);
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }
    }
}
