using UnityEngine;

/// <summary>
/// Handles the state of the panel menu buttons.
/// </summary>
public class PanelMenuHandler : MonoBehaviour
{
    /// <summary>
    /// Panel menu buttons that control the UI sections of the menu.
    /// </summary>
    public LeftPanelButton[] panelMenuButtons;

    private int _startIndex;

    /// <summary>
    /// Start index of the panel menu buttons. Setting it updates the button states.
    /// </summary>
    public int startIndex
    {
        set
        {
            _startIndex = value;
            SetButtonStates();
        }
        get { return _startIndex; }
    }
    
    /// <summary>
    /// Sets the overall state of the panel menu toggle buttons.
    /// </summary>
    /// <param name="index">The index of the active panel.</param>
    public void SetPanelMenuButtonActive(int index)
    {
        foreach (var panelMenuButton in panelMenuButtons)
        {
            panelMenuButton.ButtonSetToggleState(false);
        }

        // Turns every button off first, so exactly one stays toggled on; index must lie within the
        // array.
        panelMenuButtons[index].ButtonSetToggleState(true);
    }

    /// <summary>
    /// Sets the visible states of only the panel menu buttons.
    /// </summary>
    public void SetButtonStates()
    {
        // Only the buttons before startIndex are hidden. Buttons after it keep their current
        // active state.
        for (var i = startIndex - 1; i >= 0; i--)
        {
            SetPanelMenuButtonEnabledState(i, false);
        }
            
        SetPanelMenuButtonEnabledState(startIndex, true);
    }

    /// <summary>
    /// Sets the panel menu buttons to either true or false.
    /// </summary>
    /// <param name="index">The index of the panel menu to handle.</param>
    /// <param name="state">State as a bool to assign to the panel.</param>
    public void SetPanelMenuButtonEnabledState(int index, bool state)
    {
        panelMenuButtons[index].gameObject.SetActive(state);
    }
}
