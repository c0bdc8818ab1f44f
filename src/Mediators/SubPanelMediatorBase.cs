using System;
using UnityEngine;

namespace Mediators
{
    /// <summary>A mediator of one sub-panel, told by its master mediator when the sub-panel opens and closes.</summary>
    [Serializable]
    public abstract class SubPanelMediatorBase
    {
        public GameObject subPanel;

        /// <summary>Does nothing unless the sub-panel's mediator has something to do when it opens.</summary>
        public virtual void OnSubPanelEnable()
        {
        }

        public virtual void OnSubPanelDisable()
        {
        }
    }
}
