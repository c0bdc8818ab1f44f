using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Handles flow control for the close / open button in the settings panel.
/// </summary>
public class PanelMenuButtonHandler : MonoBehaviour, IPointerEnterHandler
{
    public ColorStyleNames lineActiveColor;
    public ColorStyleNames lineHoverColor;
    public ColorStyleNames transparentColor;
    public Image lineActive;
    public Image lineHover;
    public bool selected;

    /// <summary>
    /// Called whenever a pointer enters the gameobject containing this component.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // A selected button keeps its look, so hovering does not recolour its hover line.
        if (!selected)
        {
            lineHover.color = ColorStyleUtil.Instance.GetColorFromStyle(lineHoverColor);
        }
    }
}
