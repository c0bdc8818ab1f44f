using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Controls
{
    /// <summary>
    /// Shows a tooltip next to the cursor while the pointer is over this object, above the cursor
    /// or below it.
    /// </summary>
    public class ToolTipInstantiator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private RectTransform _toolTip;
        [SerializeField] private float _cursorOffset = 20f;

        private bool _toolTipBelowCursor;

        public bool SetToolTipBelowCursor
        {
            set => _toolTipBelowCursor = value;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            float offset = _toolTipBelowCursor ? -_cursorOffset : _cursorOffset;
            _toolTip.position = eventData.position + new Vector2(0, offset);
            _toolTip.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _toolTip.gameObject.SetActive(false);
        }
    }
}
