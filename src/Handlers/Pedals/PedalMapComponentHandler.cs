using System;
using System.Collections.Generic;
using AwesomeCharts;
using UnityEngine;
using Assets.Race_Hub_Scripts.Util;
using Mediators.Pedals;

namespace Handlers.Pedals
{
    /// <summary>
    /// Forwards the edit events and curve data of the graph editor, and keeps its own listener
    /// lists so callers never subscribe to the editor directly.
    /// </summary>
    [Serializable]
    public class PedalMapComponentHandler : MonoBehaviour
    {
        private readonly List<Action>
            graphEditedAction = new List<Action>();

        private readonly List<Action> 
            graphEditedEndAction = new List<Action>();
        
        [SerializeField] private GraphEditorComponentBase graphEditor;
        [SerializeField] private GraphComponentBase graph;

        /// <summary>
        /// Call once only, because each call adds the forwarding handlers again and every edit
        /// would then fire twice.
        /// </summary>
        public void Init()
        {
            graphEditor.AddValueUpdateActions(OnGraphEdited);
            graphEditor.AddValueUpdateEndedActions(OnGraphEditedEnd);
        }

        /// <summary>
        /// Fires while the curve is being edited; the end action fires once the edit is finished.
        /// </summary>
        private void OnGraphEdited()
        {
            ActionUtil.RunActionList(graphEditedAction);
        }
        
        private void OnGraphEditedEnd()
        {
            ActionUtil.RunActionList(graphEditedEndAction);
        }

        public float GetGraphYValue(float x)
        {
            return graphEditor.GetYValue(x);
        }

        public void AddOnGraphEditedAction(Action action)
        {
            graphEditedAction.Add(action);
        }
        
        public void AddOnGraphEditedEndAction(Action action)
        {
            graphEditedEndAction.Add(action);
        }

        public List<LineEntry> GetLineChartEntries()
        {
            return graphEditor.GetLineChartEntries();
        }

        public void SetLineChartEntries(List<LineEntry> entries)
        {
            graphEditor.SetLineChartEntries(entries);
        }

        /// <summary>
        /// Evaluates the given entries rather than the curve on screen, so a curve can be sampled
        /// without displaying it.
        /// </summary>
        public float[] GetYValuesFromExternalEntries(float[] xValues, List<LineEntry> lineEntries)
        {
            return graphEditor.GetYValuesFromExternalEntries(xValues, lineEntries);
        }

        public void SetGraphEditorEnabledState(bool state)
        {
            graphEditor.SetGraphEnabledState(state);
        }

        /// <summary>
        /// As minimum points are introduced by graph editor component if active brake map is preset type map with points 
        /// closer to each other than graph editor minimum point distance, adding points closer to another points
        /// invokes a warning (showing invalid point) though anyway distance will be correctly set.
        /// 
        /// This method checks distance between points of preset brake map to ensure minimum distance from graph editor component is maintained
        /// </summary>
        public void SetMinDataPointsForGraph()
        {
            graphEditor.CheckDistanceBetweenPoints();
        }

        public bool CheckDataPointsForValidDistance()
        {
            return graphEditor.CheckDataPointsForValidDistance();
        }

        public void ValidateGraphEditorValues()
        {
            graphEditor.ValidateGraphEditorValues();
        }

        public void SetButtonColorHandlerInGraphEditor(ButtonColorHandler buttonColorHandler)
        {
            graphEditor.SetButtonColorHandler(buttonColorHandler);
        }
    }
}
