using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of LED selectors made from a prefab, numbered from 0. A click flips the clicked
/// selector's selection, then the listeners get its colour and index. Colours and selections set
/// in code run no listeners.
/// </summary>
public class LEDSelectorGroup : MonoBehaviour
{
    [SerializeField] private LEDSelectorHandler _ledSelectorPrefab;
    [SerializeField] private int _selectorCount;

    private readonly List<LEDSelectorHandler> _ledSelectorHandlers = new List<LEDSelectorHandler>();
    private readonly List<Action<Color, int>> _selectorActions = new List<Action<Color, int>>();

    /// <summary>Replaces the selectors with _selectorCount new, unselected ones under this object.</summary>
    public void RebuildSelectors()
    {
        foreach (LEDSelectorHandler selector in _ledSelectorHandlers)
        {
            if (selector != null)
            {
                Destroy(selector.gameObject);
            }
        }

        _ledSelectorHandlers.Clear();
        for (int i = 0; i < _selectorCount; i++)
        {
            LEDSelectorHandler selector = Instantiate(_ledSelectorPrefab, transform);
            int index = i;
            selector.SetClickAction(() => OnSelectorClick(index));
            selector.Selected = false;
            selector.gameObject.SetActive(true);
            _ledSelectorHandlers.Add(selector);
        }
    }

    public void AddSelectorActionToGroup(Action<Color, int> selectorAction)
    {
        _selectorActions.Add(selectorAction);
    }

    /// <summary>The i-th selector takes the i-th colour, as far as both go.</summary>
    public void SetMultipleLEDSelectorColorsWithColorList(List<Color> colors)
    {
        for (int i = 0; i < Math.Min(colors.Count, _ledSelectorHandlers.Count); i++)
        {
            _ledSelectorHandlers[i].SetColor(colors[i]);
        }
    }

    public void SetColorOnAllLEDSelectors(Color color)
    {
        foreach (LEDSelectorHandler selector in _ledSelectorHandlers)
        {
            selector.SetColor(color);
        }
    }

    /// <summary>An index with no selector is ignored.</summary>
    public void SetLEDSelectorColorWithIndex(Color color, int index)
    {
        if (IsValidIndex(index))
        {
            _ledSelectorHandlers[index].SetColor(color);
        }
    }

    public void SetColorOnSelectedLEDSelectors(Color color)
    {
        foreach (LEDSelectorHandler selector in GetAllSelectedHandlers())
        {
            selector.SetColor(color);
        }
    }

    /// <summary>Selects the selector at index, leaving the others as they are; an index with no selector is ignored.</summary>
    public void SelectLEDSelectorWithIndex(int index)
    {
        if (IsValidIndex(index))
        {
            _ledSelectorHandlers[index].Selected = true;
        }
    }

    /// <summary>Selects every selector showing the colour, leaving the others as they are.</summary>
    public void SelectLEDSelectorsWithColor(Color color)
    {
        foreach (LEDSelectorHandler selector in _ledSelectorHandlers)
        {
            if (selector.GetCurrentColor() == color)
            {
                selector.Selected = true;
            }
        }
    }

    public void DeselectAllSelectors()
    {
        foreach (LEDSelectorHandler selector in _ledSelectorHandlers)
        {
            selector.Selected = false;
        }
    }

    /// <summary>All selectors in index order; the list is a copy.</summary>
    public List<LEDSelectorHandler> GetLEDSelectorHandlers()
    {
        return new List<LEDSelectorHandler>(_ledSelectorHandlers);
    }

    /// <summary>The selected selectors in index order.</summary>
    public List<LEDSelectorHandler> GetAllSelectedHandlers()
    {
        return _ledSelectorHandlers.FindAll(selector => selector.Selected);
    }

    private void OnSelectorClick(int index)
    {
        LEDSelectorHandler selector = _ledSelectorHandlers[index];
        selector.Selected = !selector.Selected;
        _selectorActions.RunActionListWithArguments(selector.GetCurrentColor(), index);
    }

    private bool IsValidIndex(int index)
    {
        return index >= 0 && index < _ledSelectorHandlers.Count;
    }
}
