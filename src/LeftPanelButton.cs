/*
 * Sets the look of a left-panel button from three flags: activated, toggleState (selected) and
 * mouseHover. These are folded into one ButtonStates value, which UpdateGraphics maps to one of
 * five ColorObject presets. Pointer enter and exit, activation calls and ButtonSetToggleState
 * change the flags and repaint the button. Theme-change events repaint with the stored state while
 * the object is enabled. Each paint helper also checks activated, so an active preset is never
 * applied to a deactivated button, and the deactivated preset is never applied to an active one.
 */
using System;
using System.Collections.Generic;
using QuavaVex.RenroTorDevices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LeftPanelButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// LeftPanelHandler matches these types when devices are added or removed. A None entry makes
    /// the handler's deactivation pass skip this button.
    /// </summary>
    public List<SimDeviceType> deviceType;
    public ContentPanelType panelType;
    public Button button;
    public bool toggleButton;
    public bool activated;
    private bool toggleState;
    private bool mouseHover;
    public ColorObject colorActiveObj;
    public ColorObject colorActiveSelectObj;
    public ColorObject colorActiveHoverObj;
    public ColorObject colorActiveHoverSelectObj;
    public ColorObject colorDeactivatedObj;
    /// <summary>
    /// Starts as None, which makes UpdateGraphics log a warning, so Start derives the real state
    /// from the flags before the first paint.
    /// </summary>
    private ButtonStates buttonState = ButtonStates.None;

    private enum ButtonStates
    {
        ActiveNoHover,
        ActiveHover,
        SelectedNoHover,
        SelectedHover,
        Deactivated,
        None
    }

    void Start()
    {
        CheckState();
        UpdateGraphics();
    }

    void OnEnable()
    {
        ColorStyleUtil.ThemeChangedEvent += OnThemeChanged;
    }

    void OnDisable()
    {
        ColorStyleUtil.ThemeChangedEvent -= OnThemeChanged;
    }

    private void OnThemeChanged(object sender, EventArgs eventArgs)
    {
        UpdateGraphics();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseHover = true;
        // Entering checks only toggleState, but exiting also needs toggleButton. A selected button
        // that is not a toggle button therefore returns to ActiveNoHover when the pointer leaves.
        // On a deactivated button the hover state is stored, but its helpers paint nothing.
        if (toggleState)
        {
            buttonState = ButtonStates.SelectedHover;
            UpdateGraphics();
            return;
        }

        buttonState = ButtonStates.ActiveHover;
        UpdateGraphics();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseHover = false;
        if (toggleState && toggleButton)
        {
            buttonState = ButtonStates.SelectedNoHover;
            UpdateGraphics();
            return;
        }

        buttonState = ButtonStates.ActiveNoHover;
        UpdateGraphics();
    }

    public void ButtonActivate()
    {
        activated = true;
        button.interactable = true;
        // Applies default colors directly; the state follows, so a theme change repaints it as active.
        CheckState();
        ButtonActiveDefault();
    }

    public void ButtonDeactivate()
    {
        activated = false;
        button.interactable = false;
        // Deactivating also clears the selection, so the button comes back unselected when it is
        // activated again.
        toggleState = false;
        buttonState = ButtonStates.Deactivated;
        UpdateGraphics();
    }

    private void ButtonActiveDefault()
    {
        if (activated)
        {
            colorActiveObj.SetColors();
        }
    }

    private void ButtonActiveSelect()
    {
        if (activated)
        {
            colorActiveSelectObj.SetColors();
        }
    }

    private void ButtonActiveHover()
    {
        if (activated)
        {
            colorActiveHoverObj.SetColors();
        }
    }

    private void ButtonActiveHoverSelect()
    {
        if (activated)
        {
            colorActiveHoverSelectObj.SetColors();
        }
    }

    private void ButtonInactive()
    {
        if (!activated)
        {
            colorDeactivatedObj.SetColors();
        }
    }

    public void UpdateGraphics()
    {
        // Each helper called here paints only when activated matches its preset.
        switch (buttonState)
        {
            case ButtonStates.ActiveNoHover:
                ButtonActiveDefault();
                break;
            case ButtonStates.ActiveHover:
                ButtonActiveHover();
                break;
            case ButtonStates.SelectedNoHover:
                ButtonActiveSelect();
                break;
            case ButtonStates.SelectedHover:
                ButtonActiveHoverSelect();
                break;
            case ButtonStates.Deactivated:
                ButtonInactive();
                break;
            case ButtonStates.None:
                Debug.LogWarning("A button had no state when trying to update graphics state for button");
                break;
        }
    }

    private void CheckState()
    {
        if (activated)
        {
            if (mouseHover)
            {
                buttonState = toggleState ? ButtonStates.SelectedHover : ButtonStates.ActiveHover;
                return;
            }

            buttonState = toggleState ? ButtonStates.SelectedNoHover : ButtonStates.ActiveNoHover;
            return;
        }

        buttonState = ButtonStates.Deactivated;
    }

    public void ButtonSetToggleState(bool state)
    {
        toggleState = state;
        // Hover is cleared even if the pointer is still over the button, so it shows the no-hover
        // look until the next pointer enter.
        mouseHover = false;
        CheckState();
        UpdateGraphics();
    }
}
