using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An on/off button. Listeners get the new state when the user flips it, or when the state is set
/// in code without withoutNotify.
/// </summary>
public class ToggleButtonHandler : MonoBehaviour
{
    [SerializeField] private Toggle _toggle;

    private readonly List<Action<bool>> _toggleButtonDelegates = new List<Action<bool>>();

    private void Awake()
    {
        _toggle.onValueChanged.AddListener(OnToggleValueChanged);
    }

    public void AddToToggleButtonDelegate(Action<bool> toggleButtonDelegate)
    {
        _toggleButtonDelegates.Add(toggleButtonDelegate);
    }

    /// <summary>
    /// Listeners run only when the state changes and withoutNotify is false; callers that reset the
    /// button from inside a listener pass true.
    /// </summary>
    public void SetButtonState(bool state, bool withoutNotify = false)
    {
        if (withoutNotify)
        {
            _toggle.SetIsOnWithoutNotify(state);
            return;
        }

        _toggle.isOn = state;
    }

    public bool GetButtonState()
    {
        return _toggle.isOn;
    }

    private void OnToggleValueChanged(bool state)
    {
        ActionUtil.RunActionListWithArguments(_toggleButtonDelegates, state);
    }
}
