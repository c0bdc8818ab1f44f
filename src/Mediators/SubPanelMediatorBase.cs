using System;
using UnityEngine;

namespace Mediators
{
    /// <summary>A mediator of one sub-panel, told by its master mediator when the sub-panel opens and closes.</summary>
    [Serializable]
    public abstract class SubPanelMediatorBase
    {
        public GameObject subPanel;

        public abstract void OnSubPanelEnable();
        public abstract void OnSubPanelDisable();
    }
}
