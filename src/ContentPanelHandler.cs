/*
 * Turns scene panel changes into mediator calls and wires the sub-menu buttons. Start registers
 * OnPanelChanged with SceneHandlerHelper and makes each menu button select its own index. On each
 * change the handler finds the content panel that owns the new sub-panel. It tells the mediators
 * what closed and then what opened, and keeps both for the next change to compare against.
 */
using System.Collections.Generic;
using Mediators;
using Race_Hub_Scripts.RenroTorDevices.XML;
using ServicesAndManagers;
using UnityEngine;

/// <summary>
/// Opens content panels by type and drives their sub-menus: a content panel opens on the
/// sub-menu button at its start index, and the selected sub-menu button is toggled on. The master
/// mediators hear when their content panel and its sub-panels open and close.
/// </summary>
public class ContentPanelHandler : SingletonMonoBehaviour<ContentPanelHandler>
{
    [SerializeField] private List<SerializableKeyValuePair<ContentPanelType, PanelMenuHandler>> contentPanelMenus;
    /// <summary>
    /// Each mediator must implement IMasterMediator, or the casts in OnPanelChanged throw.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<ContentPanelType, MonoBehaviour>> contentPanelMediators;
    [SerializeField] private List<SceneHandlerPanelAssociation> panelAssociations;

    /// <summary>
    /// NONE and null at first, so the first change disables nothing and enables the new content
    /// panel.
    /// </summary>
    private ContentPanelType openContentPanel = ContentPanelType.NONE;
    private GameObject openSubPanel;

    private void Start()
    {
        SceneHandlerHelper.AddPanelChangedAction(OnPanelChanged);
        foreach (SerializableKeyValuePair<ContentPanelType, PanelMenuHandler> contentPanelMenu in contentPanelMenus)
        {
            PanelMenuHandler menu = contentPanelMenu.Val;
            for (int i = 0; i < menu.panelMenuButtons.Length; i++)
            {
                // Copied on each pass so each listener selects its own button, not the loop's
                // final index.
                int index = i;
                menu.panelMenuButtons[i].button.onClick.AddListener(() => menu.SetPanelMenuButtonActive(index));
            }
        }
    }

    private void OnPanelChanged(PanelTypes panelType)
    {
        // A panel in no association is ignored and leaves the open state unchanged; the first
        // association listing it wins.
        SceneHandlerPanelAssociation association = panelAssociations.Find(a => a.associations.Exists(p => p.panelType == panelType));
        if (association == null)
        {
            return;
        }

        GameObject subPanel = association.associations.Find(p => p.panelType == panelType).panelObject;
        // All disables run before any enable. Every mediator hears the old sub-panel close, but
        // only the old content panel's mediator hears its panel close, and only when the content
        // panel changes.
        foreach (SerializableKeyValuePair<ContentPanelType, MonoBehaviour> mediator in contentPanelMediators)
        {
            if (openSubPanel != null)
            {
                ((IMasterMediator)mediator.Val).OnSubPanelDisable(openSubPanel);
            }
            if (mediator.Key == openContentPanel && mediator.Key != association.contentPanelType)
            {
                ((IMasterMediator)mediator.Val).OnPanelDisable();
            }
        }
        // Example: going from sub-panel A to B within one content panel gives each mediator
        // OnSubPanelDisable(A), then OnSubPanelEnable(B), and no panel enable or disable.
        foreach (SerializableKeyValuePair<ContentPanelType, MonoBehaviour> mediator in contentPanelMediators)
        {
            if (mediator.Key == association.contentPanelType && mediator.Key != openContentPanel)
            {
                ((IMasterMediator)mediator.Val).OnPanelEnable();
            }
            ((IMasterMediator)mediator.Val).OnSubPanelEnable(subPanel);
        }

        openContentPanel = association.contentPanelType;
        openSubPanel = subPanel;
    }

    public void PanelActivateWithEnum(ContentPanelType contentPanelType)
    {
        PanelMenuHandler menu = GetMenu(contentPanelType);
        int startIndex = menu.startIndex;
        menu.panelMenuButtons[startIndex].button.onClick.Invoke();
        // Opening a panel tells its mediator, which may name another start page: that page is shown.
        if (menu.startIndex != startIndex)
        {
            menu.panelMenuButtons[menu.startIndex].button.onClick.Invoke();
        }
    }

    public void SetStartIndex(ContentPanelType contentPanelType, int index)
    {
        GetMenu(contentPanelType).startIndex = index;
    }

    private PanelMenuHandler GetMenu(ContentPanelType contentPanelType)
    {
        return contentPanelMenus.Find(menu => menu.Key == contentPanelType).Val;
    }
}
