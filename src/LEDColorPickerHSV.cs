using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks an LED colour as hue, saturation and brightness on three sliders. Listeners get the colour
/// at full brightness and the brightness (0..1) apart, while dragging and when a drag ends.
/// </summary>
public class LEDColorPickerHSV : MonoBehaviour
{
    [SerializeField] private SliderHandler _hueSlider;
    [SerializeField] private SliderHandler _saturationSlider;
    [SerializeField] private SliderHandler _brightnessSlider;

    private readonly List<Action<Color, float>> _colorChangedFullBrightnessActions = new List<Action<Color, float>>();
    private readonly List<Action<Color, float>> _colorChangedFullBrightnessDragEndActions = new List<Action<Color, float>>();

    public Color colorRGBFullBrightness { get; private set; }

    private void Awake()
    {
        colorRGBFullBrightness = Color.HSVToRGB(_hueSlider.sliderValue, _saturationSlider.sliderValue, 1);
        foreach (SliderHandler slider in new[] { _hueSlider, _saturationSlider, _brightnessSlider })
        {
            slider.AddToSliderDelegate(value => OnPickerChanged(_colorChangedFullBrightnessActions));
            slider.AddToSliderDelegateDragEnd(value => OnPickerChanged(_colorChangedFullBrightnessDragEndActions));
        }
    }

    public void AddColorChangedFullBrightnessAction(Action<Color, float> action)
    {
        _colorChangedFullBrightnessActions.Add(action);
    }

    public void AddColorChangedFullBrightnessDragEndAction(Action<Color, float> action)
    {
        _colorChangedFullBrightnessDragEndActions.Add(action);
    }

    /// <summary>
    /// Moves hue and saturation to the colour's. The brightness slider moves to brightness only with
    /// setBrightness, else it keeps its place. Listeners are not run.
    /// </summary>
    public void SetColorAndPickerPositionFromRGB(Color color, bool setBrightness = false, float brightness = 1f)
    {
        Color.RGBToHSV(color, out float hue, out float saturation, out float _);
        _hueSlider.SetSliderValue(hue);
        _saturationSlider.SetSliderValue(saturation);
        if (setBrightness)
        {
            _brightnessSlider.SetSliderValue(brightness);
        }

        colorRGBFullBrightness = Color.HSVToRGB(hue, saturation, 1);
    }

    private string OnPickerChanged(List<Action<Color, float>> actions)
    {
        colorRGBFullBrightness = Color.HSVToRGB(_hueSlider.sliderValue, _saturationSlider.sliderValue, 1);
        actions.RunActionListWithArguments(colorRGBFullBrightness, _brightnessSlider.sliderValue);
        return "";
    }
}
