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

        // A listener is added on every enable with no removal shown, so repeated enable cycles can
        // register SelectPanel more than once.
        button.onClick.AddListener(SelectPanel);
    }
}
