using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuavaVex.RenroTorDevices.Handlers
{
    /// <summary>
    /// The bar of one pedal in the calibration panel. Coloured areas mark ranges of the travel
    /// (0..1); the bottom slider sets the inner deadzone and the top slider the outer one; the input
    /// slider follows the pedal while it is calibrated; one button starts and completes a
    /// calibration and the other cancels it.
    /// </summary>
    public class CalibrationBarHandler : MonoBehaviour
    {
        public TMP_Text subTitleInputText;
        public TMP_Text valueInputSliderText;
        public CalibrationMessageHandler calibrationMessageHandler;

        /// <summary>
        /// Area 0 is set up in the scene; added areas are copies of it.
        /// </summary>
        [SerializeField] private List<RectTransform> areas;
        [SerializeField] private SliderHandler slider;
        [SerializeField] private SliderHandler sliderTop;
        [SerializeField] private TMP_Text valueText;
        [SerializeField] private TMP_Text valueTextTop;
        [SerializeField] private Slider inputSlider;
        [SerializeField] private TMP_Text inputValueText;
        [SerializeField] private Button buttonCalibration;
        [SerializeField] private TMP_Text buttonCalibrationText;
        [SerializeField] private Button buttonCancel;
        [SerializeField] private TMP_Text buttonCancelText;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private GameObject pedalMapsWarning;

        private readonly List<Action<float>> _calibrationBarChangedActions = new List<Action<float>>();
        private readonly List<Action<float>> _calibrationBarTopChangedActions = new List<Action<float>>();
        private readonly List<Action<float>> _calibrationBarOnDragEndActions = new List<Action<float>>();
        private readonly List<Action<float>> _calibrationBarTopOnDragEndActions = new List<Action<float>>();
        private readonly List<Action> _buttonCalibrationClickedActions = new List<Action>();
        private readonly List<Action> _buttonCancelClickedActions = new List<Action>();

        private void Awake()
        {
            slider.AddToSliderDelegate(value => RunSliderActions(_calibrationBarChangedActions, value));
            sliderTop.AddToSliderDelegate(value => RunSliderActions(_calibrationBarTopChangedActions, value));
            slider.AddToSliderDelegateDragEnd(value => RunSliderActions(_calibrationBarOnDragEndActions, value));
            sliderTop.AddToSliderDelegateDragEnd(value => RunSliderActions(_calibrationBarTopOnDragEndActions, value));

            buttonCalibration.onClick.AddListener(() => ActionUtil.RunActionList(_buttonCalibrationClickedActions));
            buttonCancel.onClick.AddListener(() => ActionUtil.RunActionList(_buttonCancelClickedActions));
        }

        /// <summary>
        /// Adds a copy of area 0 in the style's colour and returns its index for SetArea.
        /// </summary>
        public int AddArea(ColorStyleNames colorStyle)
        {
            RectTransform area = Instantiate(areas[0], areas[0].parent);
            area.GetComponent<Image>().color = ColorStyleUtil.Instance.GetColorFromStyle(colorStyle);
            areas.Add(area);
            return areas.Count - 1;
        }

        /// <summary>
        /// Stretches the area from start to end of the bar (0..1); start equal to end hides it.
        /// </summary>
        public void SetArea(int index, float start, float end)
        {
            areas[index].anchorMin = new Vector2(Mathf.Clamp01(start), 0f);
            areas[index].anchorMax = new Vector2(Mathf.Clamp01(end), 1f);
        }

        public void AddCalibrationBarChangedAction(Action<float> action)
        {
            _calibrationBarChangedActions.Add(action);
        }

        public void AddCalibrationBarTopChangedAction(Action<float> action)
        {
            _calibrationBarTopChangedActions.Add(action);
        }

        public void AddCalibrationBarOnDragEndAction(Action<float> action)
        {
            _calibrationBarOnDragEndActions.Add(action);
        }

        public void AddCalibrationBarTopOnDragEndAction(Action<float> action)
        {
            _calibrationBarTopOnDragEndActions.Add(action);
        }

        public void AddButtonCalibrationClickedAction(Action action)
        {
            _buttonCalibrationClickedActions.Add(action);
        }

        public void AddButtonCancelClickedAction(Action action)
        {
            _buttonCancelClickedActions.Add(action);
        }

        /// <summary>
        /// Moves the bottom slider, or the top one with useTopSlider. With setListeners the slider's
        /// change listeners run as if the user had moved it.
        /// </summary>
        public void SetValue(float value, bool setListeners = false, bool useTopSlider = false)
        {
            (useTopSlider ? sliderTop : slider).SetSliderValue(value, setListeners);
        }

        public void SetValueString(string text, bool useTopSlider = false)
        {
            (useTopSlider ? valueTextTop : valueText).text = text;
        }

        public void SetSliderActive(bool state, bool useTopSlider = false)
        {
            (useTopSlider ? sliderTop : slider).gameObject.SetActive(state);
        }

        public void SetInputSliderValue(float value)
        {
            inputSlider.value = value;
        }

        public void SetInputSliderActive(bool state)
        {
            inputSlider.gameObject.SetActive(state);
        }

        public void SetInputSliderTextActive(bool state)
        {
            valueInputSliderText.gameObject.SetActive(state);
        }

        public void SetInputValueString(string text)
        {
            inputValueText.text = text;
        }

        public void SetInputValueTextActive(bool state)
        {
            inputValueText.gameObject.SetActive(state);
        }

        public void SetButtonText(string text, bool cancelButton = false)
        {
            (cancelButton ? buttonCancelText : buttonCalibrationText).text = text;
        }

        public void SetButtonActive(bool state, bool cancelButton = false)
        {
            (cancelButton ? buttonCancel : buttonCalibration).gameObject.SetActive(state);
        }

        public void SetButtonInteractable(bool state, bool cancelButton = false)
        {
            (cancelButton ? buttonCancel : buttonCalibration).interactable = state;
        }

        /// <summary>
        /// The canvas group dims and locks the bar, so true greys the bar out (as for the pedals not
        /// being calibrated) and false shows it as usual.
        /// </summary>
        public void SetCanvasGroupState(bool state)
        {
            canvasGroup.enabled = state;
        }

        public void SetPedalMapsWarningActive(bool state)
        {
            pedalMapsWarning.SetActive(state);
        }

        /// <summary>
        /// The slider handlers show what a listener returns; these listeners leave the value text
        /// to SetValueString.
        /// </summary>
        private static string RunSliderActions(List<Action<float>> actions, float value)
        {
            ActionUtil.RunActionListWithArguments(actions, value);
            return null;
        }
    }
}
