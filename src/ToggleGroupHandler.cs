using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Two exclusive toggles read as one bool: true while the first is on, false while the second is.
/// Listeners get the new state when the user switches.
/// </summary>
public class ToggleGroupHandler : MonoBehaviour
{
    [SerializeField] private Toggle _toggleTrue;
    [SerializeField] private Toggle _toggleFalse;

    private readonly List<Action<bool>> _toggleActions = new List<Action<bool>>();

    private void Awake()
    {
        _toggleTrue.onValueChanged.AddListener(isOn => OnToggleChanged(true, isOn));
        _toggleFalse.onValueChanged.AddListener(isOn => OnToggleChanged(false, isOn));
    }

    public void AddToggleAction(Action<bool> toggleAction)
    {
        _toggleActions.Add(toggleAction);
    }

    public void SetToggleState(bool state, bool invoke)
    {
        _toggleTrue.SetIsOnWithoutNotify(state);
        _toggleFalse.SetIsOnWithoutNotify(!state);

        if (invoke)
        {
            ActionUtil.RunActionListWithArguments(_toggleActions, state);
        }
    }

    public bool GetToggleStateAsBool()
    {
        return _toggleTrue.isOn;
    }

    public void SetToggleGroupVisibilityState(bool state)
    {
        _toggleTrue.gameObject.SetActive(state);
        _toggleFalse.gameObject.SetActive(state);
    }

    /// <summary>
    /// Switching one toggle on switches the other off. Switching the active one off is undone, so
    /// one of the two is always on.
    /// </summary>
    private void OnToggleChanged(bool toggleValue, bool isOn)
    {
        SetToggleState(toggleValue, isOn);
    }
}
