// Stand-in for Unity's UI event system (UnityEngine.EventSystems). With nothing drawn, the UI under
// the pointer is what the host places there (none unless set); raycasts find it.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        private void OnEnable()
        {
            current = this;
        }

        /// <summary>Stand-in only: the UI objects under the pointer, topmost first, as the host places them.</summary>
        public List<GameObject> pointerHits { get; } = new List<GameObject>();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (GameObject hit in pointerHits)
            {
                if (hit != null && hit.activeInHierarchy)
                {
                    raycastResults.Add(new RaycastResult { gameObject = hit });
                }
            }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
