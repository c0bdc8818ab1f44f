/*
 * Shows one UI panel at a time. Each association groups panel objects under a shared content
 * panel, and switching activates the matching panel and its content panel while hiding the rest.
 * The chosen type is stored statically and passed to every registered listener.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using ServicesAndManagers;

public class SceneHandlerHelper : SingletonMonoBehaviour<SceneHandlerHelper>
{
    //Inspector
    [SerializeField]
    private List<SceneHandlerPanelAssociation> PanelAssociations;

    private List<Action<PanelTypes>> panelChangedActions = new List<Action<PanelTypes>>();

    public static PanelTypes currentPanel;

    /// <summary>
    /// Sets provided panel as active
    /// </summary>
    public GameObject SetPanelStateOn(PanelTypes panelType)
    {
        // Stays null if no entry matches; with several matches, the last one is returned.
        GameObject panel = null;

        ContentPanelType selectedContentPanelType = ContentPanelType.NONE;

        foreach (SceneHandlerPanelAssociation association in PanelAssociations)
        {
            foreach (var associationPanelType in association.associations)
            {
                if (associationPanelType.panelType.Equals(panelType))
                {
                    selectedContentPanelType = association.contentPanelType;

                    associationPanelType.panelObject.SetActive(true);

                    if (association.contentPanel != null)
                    {
                        association.contentPanel.SetActive(true);
                    }

                    panel = associationPanelType.panelObject;
                }
                else
                {
                    associationPanelType.panelObject.SetActive(false);
                }
            }

            // This compares against the type selected so far, so associations before the match are
            // compared with NONE. An association of type NONE there keeps its content panel in its
            // current state.
            if (!association.contentPanelType.Equals(selectedContentPanelType))
            {
                if (association.contentPanel != null)
                {
                    association.contentPanel.SetActive(false);
                }
            }
        }

        currentPanel = panelType;
        // Listeners run and currentPanel is updated even when nothing matched.
        panelChangedActions.TryRunActionListWithArguments<PanelTypes>(panelType);
        return panel;
    }

    /// <summary>
    /// Sets provided panel as active
    /// </summary>
    public static void ChangePanel(PanelTypes panelType)
    {
        Instance.SetPanelStateOn(panelType);
    }

    public static void AddPanelChangedAction(Action<PanelTypes> action)
    {
        Instance.panelChangedActions.Add(action);
    }
}

/// <summary>
/// Inspector data: one content panel and the panels that belong with it.
/// </summary>
[Serializable]
public class SceneHandlerPanelAssociation
{
    [SerializeField]
    public ContentPanelType contentPanelType;
    [SerializeField]
    public GameObject contentPanel;
    [SerializeField]
    public List<SceneHandlerPanelAssociationType> associations;
}

[Serializable]
public class SceneHandlerPanelAssociationType
{
    [SerializeField]
    public PanelTypes panelType;
    [SerializeField]
    public GameObject panelObject;
}
