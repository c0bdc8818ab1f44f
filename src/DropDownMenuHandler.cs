using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Wraps a dropdown whose items are built in code. Listeners get the index the user picks.
/// </summary>
public class DropDownMenuHandler : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown _dropdown;

    private readonly List<Action<int>> _dropdownActionsSelected = new List<Action<int>>();
    private int _selectedIndex;

    private void Awake()
    {
        _dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
    }

    public void AddDropdownActionSelected(Action<int> dropdownAction)
    {
        _dropdownActionsSelected.Add(dropdownAction);
    }

    public void DestroyAllDropDownMenuItems()
    {
        _dropdown.ClearOptions();
        _selectedIndex = 0;
    }

    /// <summary>
    /// Appends an item, or puts it first with insertAtTop. With selectItem the new item becomes the
    /// selection, and invokeActions then runs the listeners for it.
    /// </summary>
    public void AddDropDownMenuItem(string itemName, bool selectItem = false, bool invokeActions = false,
        bool insertAtTop = false)
    {
        int index = insertAtTop ? 0 : _dropdown.options.Count;
        _dropdown.options.Insert(index, new TMP_Dropdown.OptionData(itemName));

        if (selectItem)
        {
            SelectDropDownMenuItem(index, invokeActions);
        }
        else if (insertAtTop && _dropdown.options.Count > 1)
        {
            // The selected item moved down one place.
            SelectDropDownMenuItem(_selectedIndex + 1);
        }
    }

    /// <summary>
    /// Selects an item without raising the dropdown's own event; invokeActions runs the listeners.
    /// The index is kept as given, so a caller can tell when it named no item.
    /// </summary>
    public void SelectDropDownMenuItem(int index, bool invokeActions = false)
    {
        _selectedIndex = index;
        _dropdown.SetValueWithoutNotify(index);

        if (invokeActions)
        {
            ActionUtil.RunActionListWithArguments(_dropdownActionsSelected, index);
        }
    }

    public int GetSelectedIndex()
    {
        return _selectedIndex;
    }

    private void OnDropdownValueChanged(int index)
    {
        _selectedIndex = index;
        ActionUtil.RunActionListWithArguments(_dropdownActionsSelected, index);
    }
}
