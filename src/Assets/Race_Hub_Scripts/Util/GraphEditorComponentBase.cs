using System;
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Race_Hub_Scripts.Util
{
    /// <summary>
    /// Edits a curve of points, each a position (x, 0..maxX) and a value (y, 0..maxY), kept in
    /// order of position. A point's button selects it and the two sliders move the selected point;
    /// listeners run while a slider moves it and once the slider is released. The first and last
    /// points keep their position, and the others stay minPointDistance apart along x.
    /// </summary>
    public class GraphEditorComponentBase : MonoBehaviour
    {
        [SerializeField] private RectTransform graphArea;
        [SerializeField] private Button pointButtonTemplate;
        [SerializeField] private SliderHandler sliderPosition;
        [SerializeField] private SliderHandler sliderValue;
        [SerializeField] private float maxX = 100f;
        [SerializeField] private float maxY = 100f;
        [SerializeField] private float minPointDistance = 5f;

        private const float DistanceTolerance = 0.001f;

        private readonly List<Action> _valueUpdateActions = new List<Action>();
        private readonly List<Action> _valueUpdateEndedActions = new List<Action>();

        private readonly List<LineEntry> _entries = new List<LineEntry>();
        private readonly List<Button> _pointButtons = new List<Button>();
        private int _selectedIndex;
        private bool _graphEnabled = true;

        /// <summary>Kept for the point buttons' colours; it has no member to call yet.</summary>
        private ButtonColorHandler _buttonColorHandler;

        private void Awake()
        {
            sliderPosition.AddToSliderDelegate(OnSliderPositionChanged);
            sliderValue.AddToSliderDelegate(OnSliderValueChanged);
            sliderPosition.AddToSliderDelegateDragEnd(OnSliderDragEnd);
            sliderValue.AddToSliderDelegateDragEnd(OnSliderDragEnd);
        }

        public void AddValueUpdateActions(Action action)
        {
            _valueUpdateActions.Add(action);
        }

        public void AddValueUpdateEndedActions(Action action)
        {
            _valueUpdateEndedActions.Add(action);
        }

        /// <summary>
        /// The curve's value at x, straight between points; left of the first point it is the first
        /// value and right of the last point the last value.
        /// </summary>
        public float GetYValue(float x)
        {
            return Interpolate(_entries, x);
        }

        /// <summary>
        /// Copies, so a caller may keep them while the curve is edited further.
        /// </summary>
        public List<LineEntry> GetLineChartEntries()
        {
            return _entries.Select(entry => new LineEntry(entry.position, entry.value)).ToList();
        }

        /// <summary>
        /// Copies the entries in order of position and shows them without running the listeners,
        /// since the curve was not edited by the user.
        /// </summary>
        public void SetLineChartEntries(List<LineEntry> entries)
        {
            _entries.Clear();
            _entries.AddRange(entries.OrderBy(entry => entry.position)
                .Select(entry => new LineEntry(entry.position, entry.value)));

            while (_pointButtons.Count < _entries.Count)
            {
                AddPointButton();
            }

            while (_pointButtons.Count > _entries.Count)
            {
                Destroy(_pointButtons[_pointButtons.Count - 1].gameObject);
                _pointButtons.RemoveAt(_pointButtons.Count - 1);
            }

            RefreshPoints();
        }

        /// <summary>
        /// Reads only its arguments, so it may run on any thread. Entries need not be in order;
        /// without entries every value is 0.
        /// </summary>
        public float[] GetYValuesFromExternalEntries(float[] xValues, List<LineEntry> lineEntries)
        {
            List<LineEntry> sortedEntries = lineEntries.OrderBy(entry => entry.position)
                .Select(entry => new LineEntry(entry.position, entry.value)).ToList();

            return xValues.Select(x => Interpolate(sortedEntries, x)).ToArray();
        }

        /// <summary>
        /// A disabled graph keeps showing its curve, but its points can't be selected or moved.
        /// </summary>
        public void SetGraphEnabledState(bool state)
        {
            _graphEnabled = state;
            sliderPosition.SetInteractable(state);
            sliderValue.SetInteractable(state);

            foreach (Button pointButton in _pointButtons)
            {
                pointButton.interactable = state;
            }
        }

        /// <summary>
        /// Moves the inner points apart until each is at least minPointDistance from the one before
        /// and the one after it; the first and last points stay. Listeners are not run.
        /// </summary>
        public void CheckDistanceBetweenPoints()
        {
            for (int i = 1; i < _entries.Count - 1; i++)
            {
                _entries[i].position = Mathf.Max(_entries[i].position, _entries[i - 1].position + minPointDistance);
            }

            for (int i = _entries.Count - 2; i > 0; i--)
            {
                _entries[i].position = Mathf.Min(_entries[i].position, _entries[i + 1].position - minPointDistance);
            }

            RefreshPoints();
        }

        public bool CheckDataPointsForValidDistance()
        {
            for (int i = 1; i < _entries.Count; i++)
            {
                if (_entries[i].position - _entries[i - 1].position < minPointDistance - DistanceTolerance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clamps every point into the axes and puts the points back in order of position.
        /// </summary>
        public void ValidateGraphEditorValues()
        {
            foreach (LineEntry entry in _entries)
            {
                entry.position = Mathf.Clamp(entry.position, 0f, maxX);
                entry.value = Mathf.Clamp(entry.value, 0f, maxY);
            }

            List<LineEntry> sortedEntries = _entries.OrderBy(entry => entry.position).ToList();
            _entries.Clear();
            _entries.AddRange(sortedEntries);

            RefreshPoints();
        }

        public void SetButtonColorHandler(ButtonColorHandler buttonColorHandler)
        {
            _buttonColorHandler = buttonColorHandler;
        }

        /// <summary>
        /// Expects the entries in order of position.
        /// </summary>
        private static float Interpolate(List<LineEntry> sortedEntries, float x)
        {
            if (sortedEntries.Count == 0)
            {
                return 0f;
            }

            if (x <= sortedEntries[0].position)
            {
                return sortedEntries[0].value;
            }

            for (int i = 1; i < sortedEntries.Count; i++)
            {
                LineEntry right = sortedEntries[i];

                if (x > right.position)
                {
                    continue;
                }

                LineEntry left = sortedEntries[i - 1];
                float width = right.position - left.position;

                return width <= 0f ? right.value : left.value + (right.value - left.value) * (x - left.position) / width;
            }

            return sortedEntries[sortedEntries.Count - 1].value;
        }

        private void AddPointButton()
        {
            int index = _pointButtons.Count;
            Button pointButton = Instantiate(pointButtonTemplate, graphArea);
            pointButton.gameObject.SetActive(true);
            pointButton.interactable = _graphEnabled;
            pointButton.onClick.AddListener(() => SelectPoint(index));
            _pointButtons.Add(pointButton);
        }

        private void SelectPoint(int index)
        {
            if (!_graphEnabled || index >= _entries.Count)
            {
                return;
            }

            _selectedIndex = index;
            SetSlidersToSelectedPoint();
        }

        /// <summary>
        /// Places every point button at its point (anchors as fractions of the graph area) and
        /// moves the sliders to the selected point, which falls back to the first one when gone.
        /// </summary>
        private void RefreshPoints()
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                PlacePointButton(i);
            }

            if (_selectedIndex >= _entries.Count)
            {
                _selectedIndex = 0;
            }

            SetSlidersToSelectedPoint();
        }

        private void PlacePointButton(int index)
        {
            RectTransform pointTransform = (RectTransform)_pointButtons[index].transform;
            Vector2 anchor = new Vector2(_entries[index].position / maxX, _entries[index].value / maxY);
            pointTransform.anchorMin = anchor;
            pointTransform.anchorMax = anchor;
        }

        private void SetSlidersToSelectedPoint()
        {
            if (_selectedIndex >= _entries.Count)
            {
                return;
            }

            sliderPosition.SetSliderValue(_entries[_selectedIndex].position / maxX, updateText: true);
            sliderValue.SetSliderValue(_entries[_selectedIndex].value / maxY, updateText: true);
        }

        /// <summary>
        /// The first and last points keep their position; the others stop minPointDistance short of
        /// their neighbours, and the slider is moved back to where the point stopped.
        /// </summary>
        private string OnSliderPositionChanged(float normalizedPosition)
        {
            if (!_graphEnabled || _selectedIndex >= _entries.Count)
            {
                return null;
            }

            LineEntry entry = _entries[_selectedIndex];

            if (_selectedIndex > 0 && _selectedIndex < _entries.Count - 1)
            {
                float lowest = _entries[_selectedIndex - 1].position + minPointDistance;
                float highest = _entries[_selectedIndex + 1].position - minPointDistance;

                if (lowest <= highest)
                {
                    entry.position = Mathf.Clamp(normalizedPosition * maxX, lowest, highest);
                }
            }

            sliderPosition.SetSliderValue(entry.position / maxX);
            OnSelectedPointMoved();

            return GetPercentText(entry.position / maxX);
        }

        private string OnSliderValueChanged(float normalizedValue)
        {
            if (!_graphEnabled || _selectedIndex >= _entries.Count)
            {
                return null;
            }

            _entries[_selectedIndex].value = Mathf.Clamp(normalizedValue * maxY, 0f, maxY);
            OnSelectedPointMoved();

            return GetPercentText(normalizedValue);
        }

        private void OnSelectedPointMoved()
        {
            PlacePointButton(_selectedIndex);
            ActionUtil.RunActionList(_valueUpdateActions);
        }

        private string OnSliderDragEnd(float value)
        {
            if (!_graphEnabled || _selectedIndex >= _entries.Count)
            {
                return null;
            }

            ActionUtil.RunActionList(_valueUpdateEndedActions);
            return null;
        }

        /// <summary>
        /// Whole percents, as the sliders show them when set from code.
        /// </summary>
        private static string GetPercentText(float normalized)
        {
            return Mathf.RoundToInt(normalized * 100).ToString();
        }
    }
}
