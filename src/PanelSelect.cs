using UnityEngine;

/// <summary>
/// Handles opening and closing the different panels in the main UI.
/// </summary>
public class PanelSelect : MonoBehaviour
{
    /// <summary>
    /// Main panel type this script should control.
    /// </summary>
    [SerializeField] private PanelTypes panelType;

    /// <summary>
    /// Changes to the panel type specified in the inspector.
    /// </summary>
    protected void SelectPanel()
    {
        // Panel switching is left to SceneHandlerHelper; this class only holds which panel to
        // request.
        SceneHandlerHelper.ChangePanel(panelType);
    }
}
