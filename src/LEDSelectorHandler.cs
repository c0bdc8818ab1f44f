using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One LED or colour swatch of an LED selector row: it shows a colour and whether it is
/// selected, and tells its group when it is clicked.
/// </summary>
public class LEDSelectorHandler : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private Image _colorImage;
    [SerializeField] private GameObject _selectionFrame;

    private Color _color = Color.clear;
    private bool _selected;
    private Action _clickAction;

    /// <summary>Selecting shows the selection frame; it runs no actions.</summary>
    public bool Selected
    {
        get => _selected;
        set
        {
            _selected = value;
            if (_selectionFrame != null)
            {
                _selectionFrame.SetActive(value);
            }
        }
    }

    private void Awake()
    {
        if (_button != null)
        {
            _button.onClick.AddListener(OnClick);
        }
    }

    public Color GetCurrentColor()
    {
        return _color;
    }

    public void SetColor(Color color)
    {
        _color = color;
        if (_colorImage != null)
        {
            _colorImage.color = color;
        }
    }

    /// <summary>The action replaces any earlier one.</summary>
    public void SetClickAction(Action clickAction)
    {
        _clickAction = clickAction;
    }

    private void OnClick()
    {
        _clickAction?.Invoke();
    }
}
