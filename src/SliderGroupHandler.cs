using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using UnityEngine;

/// <summary>
/// A row of 0..1 sliders, one per rev LED, numbered from the left. The ruleset ranks the LEDs:
/// sliders of one rank move together. Listeners get (value, slider index) for every slider that
/// moves while dragging and when the drag ends; values loaded with SetSliderValues run none.
/// </summary>
public class SliderGroupHandler : MonoBehaviour
{
    [SerializeField] private List<SliderHandler> _sliders;

    private readonly List<Action<float, int>> _sliderDragActions = new List<Action<float, int>>();
    private readonly List<Action<float, int>> _sliderDragEndActions = new List<Action<float, int>>();
    private SliderGroupRuleset _ruleset;

    private void Awake()
    {
        for (int i = 0; i < _sliders.Count; i++)
        {
            int index = i;
            _sliders[i].AddToSliderDelegate(value => OnSliderDrag(index, value));
            _sliders[i].AddToSliderDelegateDragEnd(value => OnSliderDragEnd(index, value));
        }
    }

    public void AddSliderDragAction(Action<float, int> sliderDragAction)
    {
        _sliderDragActions.Add(sliderDragAction);
    }

    public void AddSliderDragEndAction(Action<float, int> sliderDragEndAction)
    {
        _sliderDragEndActions.Add(sliderDragEndAction);
    }

    /// <summary>
    /// Sliders of one rank move together from now on. The values stay as they are until a slider
    /// is dragged or the values are reshaped, so loading a ruleset changes no LED.
    /// </summary>
    public void SetNewRuleset(SliderGroupRuleset ruleset)
    {
        _ruleset = ruleset;
    }

    /// <summary>The i-th slider takes the i-th value, as far as both go; no listener runs.</summary>
    public void SetSliderValues(float[] values)
    {
        for (int i = 0; i < Math.Min(values.Length, _sliders.Count); i++)
        {
            _sliders[i].SetSliderValue(values[i], false, true);
        }
    }

    public List<float> GetSliderValuesAsList()
    {
        return _sliders.Select(slider => slider.sliderValue).ToList();
    }

    /// <summary>0 without sliders.</summary>
    public float GetHighestSliderValue()
    {
        return _sliders.Count == 0 ? 0 : _sliders.Max(slider => slider.sliderValue);
    }

    /// <summary>The first slider with the highest value; -1 without sliders.</summary>
    public int GetSliderWithHighestValueIndex()
    {
        List<float> values = GetSliderValuesAsList();
        return values.Count == 0 ? -1 : values.IndexOf(values.Max());
    }

    /// <summary>The first slider with the lowest value; -1 without sliders.</summary>
    public int GetSliderWithLowestValueIndex()
    {
        List<float> values = GetSliderValuesAsList();
        return values.Count == 0 ? -1 : values.IndexOf(values.Min());
    }

    /// <summary>Spreads the values evenly by rank between the lowest and the highest value.</summary>
    public void SetSliderValuesLinear()
    {
        SetSliderValuesWithCurve(position => position);
    }

    /// <summary>Like linear, with the steps growing by rank: position ^ gamma.</summary>
    public void SetSliderValuesExponential(float gamma)
    {
        SetSliderValuesWithCurve(position => (float)Math.Pow(position, gamma));
    }

    /// <summary>The inverse curve of the exponential one, with the steps shrinking by rank: position ^ (1 / gamma).</summary>
    public void SetSliderValuesExponentialInverse(float gamma)
    {
        SetSliderValuesWithCurve(position => (float)Math.Pow(position, 1 / gamma));
    }

    /// <summary>
    /// The lowest rank keeps the lowest value and the highest rank the highest; each rank between
    /// gets lowest + (highest - lowest) * curve(rank / highest rank). Every slider's new value then
    /// goes to the drag listeners, so the LEDs follow.
    /// </summary>
    private void SetSliderValuesWithCurve(Func<float, float> curve)
    {
        if (_sliders.Count == 0)
        {
            return;
        }

        float lowest = _sliders.Min(slider => slider.sliderValue);
        float highest = GetHighestSliderValue();
        int highestRank = Enumerable.Range(0, _sliders.Count).Max(GetRank);
        if (highestRank == 0)
        {
            return;
        }

        for (int i = 0; i < _sliders.Count; i++)
        {
            float position = (float)GetRank(i) / highestRank;
            _sliders[i].SetSliderValue(lowest + (highest - lowest) * curve(position), false, true);
        }

        for (int i = 0; i < _sliders.Count; i++)
        {
            _sliderDragActions.RunActionListWithArguments(_sliders[i].sliderValue, i);
        }
    }

    /// <summary>The other sliders of the dragged one's rank take its value; then each moved slider goes to the listeners.</summary>
    private string OnSliderDrag(int index, float value)
    {
        foreach (int partner in GetSlidersOfSameRank(index).Where(partner => partner != index))
        {
            _sliders[partner].SetSliderValue(value, false, true);
        }

        foreach (int slider in GetSlidersOfSameRank(index))
        {
            _sliderDragActions.RunActionListWithArguments(_sliders[slider].sliderValue, slider);
        }

        return GetValueText(value);
    }

    private string OnSliderDragEnd(int index, float value)
    {
        foreach (int slider in GetSlidersOfSameRank(index))
        {
            _sliderDragEndActions.RunActionListWithArguments(_sliders[slider].sliderValue, slider);
        }

        return GetValueText(value);
    }

    /// <summary>The dragged slider first, then the others of its rank.</summary>
    private IEnumerable<int> GetSlidersOfSameRank(int index)
    {
        int rank = GetRank(index);
        return new[] { index }.Concat(Enumerable.Range(0, _sliders.Count).Where(i => i != index && GetRank(i) == rank));
    }

    /// <summary>Without a ruleset every slider is a rank of its own.</summary>
    private int GetRank(int index)
    {
        return _ruleset == null ? index : _ruleset.GetRank(index, _sliders.Count);
    }

    /// <summary>The value as a whole percentage, as SliderHandler shows values set in code.</summary>
    private static string GetValueText(float value)
    {
        return Mathf.RoundToInt(value * 100).ToString();
    }
}
