using UnityEngine;

namespace Mediators
{
    /// <summary>The mediator of a content panel: told when the panel and its sub-panels open and close.</summary>
    public interface IMasterMediator
    {
        void OnPanelEnable();
        void OnPanelDisable();
        void OnSubPanelEnable(GameObject subPanel);
        void OnSubPanelDisable(GameObject subPanel);
    }
}
