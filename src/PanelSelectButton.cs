using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles opening and closing panels for buttons.
/// </summary>
public class PanelSelectButton : PanelSelect
{
    /// <summary>
    /// Button that is expected to be present for this component to work.
    /// </summary>
    [SerializeField] private Button button;

    private void OnEnable()
    {
        // Falls back to a Button on the same GameObject. With none there, the component disables
        // itself instead of throwing.
        if (button == null)
        {
            button = gameObject.GetComponent<Button>();
            
            if (button == null)
            {
                enabled = false;
                return;
            }
        }

        // Removed first, so repeated enable cycles keep one listener.
        button.onClick.RemoveListener(SelectPanel);
        button.onClick.AddListener(SelectPanel);
    }
}
