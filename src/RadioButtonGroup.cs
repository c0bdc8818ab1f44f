using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of toggles of which exactly one is on. Listeners get the index of the one the user
/// switches on.
/// </summary>
public class RadioButtonGroup : MonoBehaviour
{
    [SerializeField] private List<Toggle> _radioButtons;

    private readonly List<Action<int>> _radioButtonOnActions = new List<Action<int>>();
    private int _currentIndex;

    private void Awake()
    {
        _currentIndex = Math.Max(0, _radioButtons.FindIndex(radioButton => radioButton.isOn));
        for (int i = 0; i < _radioButtons.Count; i++)
        {
            int index = i;
            _radioButtons[i].onValueChanged.AddListener(isOn => OnRadioButtonChanged(index, isOn));
        }
    }

    public void AddRadioButtonOnAction(Action<int> radioButtonOnAction)
    {
        _radioButtonOnActions.Add(radioButtonOnAction);
    }

    /// <summary>
    /// Switches the button at index on and the others off. With invokeAction the listeners run even
    /// when that button was already on.
    /// </summary>
    public void RadioButtonSelectWithIndex(int index, bool invokeAction)
    {
        _currentIndex = index;
        for (int i = 0; i < _radioButtons.Count; i++)
        {
            _radioButtons[i].SetIsOnWithoutNotify(i == index);
        }

        if (invokeAction)
        {
            ActionUtil.RunActionListWithArguments(_radioButtonOnActions, index);
        }
    }

    public int GetCurrentIndex()
    {
        return _currentIndex;
    }

    /// <summary>Switching the active button off is undone, so one button always stays on.</summary>
    private void OnRadioButtonChanged(int index, bool isOn)
    {
        RadioButtonSelectWithIndex(isOn ? index : _currentIndex, isOn);
    }
}
