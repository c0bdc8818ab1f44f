using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Wraps a 0..1 slider and its value label. Listeners run while the value changes and when the
/// pointer is released; each returns the text the label shows for the value.
/// </summary>
public class SliderHandler : MonoBehaviour, IPointerUpHandler
{
    [SerializeField] private Slider _slider;
    [SerializeField] private TMP_Text _valueText;

    private readonly List<Func<float, string>> _sliderDelegates = new List<Func<float, string>>();
    private readonly List<Func<float, string>> _sliderDelegatesDragEnd = new List<Func<float, string>>();

    public float sliderValue => _slider.value;

    private void Awake()
    {
        _slider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    public void AddToSliderDelegate(Func<float, string> sliderDelegate)
    {
        _sliderDelegates.Add(sliderDelegate);
    }

    public void AddToSliderDelegateDragEnd(Func<float, string> sliderDelegate)
    {
        _sliderDelegatesDragEnd.Add(sliderDelegate);
    }

    public void SetInteractable(bool state)
    {
        _slider.interactable = state;
    }

    /// <summary>
    /// Moves the slider without raising its change event. With invokeDelegates the change listeners
    /// run and their text is shown; otherwise updateText shows the value as a whole percentage.
    /// </summary>
    public void SetSliderValue(float value, bool invokeDelegates = false, bool updateText = false)
    {
        _slider.SetValueWithoutNotify(value);

        if (invokeDelegates)
        {
            RunDelegates(_sliderDelegates);
        }
        else if (updateText)
        {
            SetText(Mathf.RoundToInt(_slider.value * 100).ToString());
        }
    }

    /// <summary>Releasing the pointer ends a drag or a click on the slider.</summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!_slider.interactable)
        {
            return;
        }

        RunDelegates(_sliderDelegatesDragEnd);
    }

    private void OnSliderValueChanged(float value)
    {
        RunDelegates(_sliderDelegates);
    }

    private void RunDelegates(List<Func<float, string>> delegates)
    {
        float value = _slider.value;
        foreach (Func<float, string> sliderDelegate in delegates.ToArray())
        {
            SetText(sliderDelegate(value));
        }
    }

    private void SetText(string text)
    {
        if (_valueText != null && text != null)
        {
            _valueText.text = text;
        }
    }
}
