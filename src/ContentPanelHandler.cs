using System.Collections.Generic;
using Race_Hub_Scripts.RenroTorDevices.XML;
using ServicesAndManagers;
using UnityEngine;

/// <summary>
/// Opens content panels by type and drives their sub-menus: a content panel opens on the
/// sub-menu button at its start index, and the selected sub-menu button is toggled on.
/// </summary>
public class ContentPanelHandler : SingletonMonoBehaviour<ContentPanelHandler>
{
    [SerializeField] private List<SerializableKeyValuePair<ContentPanelType, PanelMenuHandler>> contentPanelMenus;

    private void Start()
    {
        foreach (SerializableKeyValuePair<ContentPanelType, PanelMenuHandler> contentPanelMenu in contentPanelMenus)
        {
            PanelMenuHandler menu = contentPanelMenu.Val;
            for (int i = 0; i < menu.panelMenuButtons.Length; i++)
            {
                int index = i;
                menu.panelMenuButtons[i].button.onClick.AddListener(() => menu.SetPanelMenuButtonActive(index));
            }
        }
    }

    public void PanelActivateWithEnum(ContentPanelType contentPanelType)
    {
        PanelMenuHandler menu = GetMenu(contentPanelType);
        menu.panelMenuButtons[menu.startIndex].button.onClick.Invoke();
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
