/*
 * Holds one device model's sprites and writes them into the image lists that the caller passes to
 * SetImageLists. UpdateGraphicsToFitHandler gives each list its sprite and prefers the expansion
 * sprites when the expansion flag is set. SetImageLists must run before an update, or Show sees
 * null lists and changes nothing. SetExpansionState stores the flag and can redraw at once.
 */
using System;
using System.Collections.Generic;
using QuavaVex.RenroTorDevices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The graphics of one device model: its sprites, written into the product panel's images when
/// the model is connected, with other sprites for the model with its expansion, and its 3D model.
/// </summary>
[Serializable]
public class ProductGraphicsDataHandler
{
    public SimDeviceType deviceType;
    public SimDeviceClass deviceClass;
    public SimDeviceManufacturer deviceManufacturer;
    public SimDeviceWheelType deviceWheelType;
    public bool deviceVariant;
    public bool Use3DModel;
    public GameObject ModelObject3D;

    public Sprite productSprite;
    public Sprite productLEDSprite;
    public Sprite productBackgroundSprite;
    public Sprite productLogoSprite;
    public Sprite productLogoBottomSprite;
    public Sprite productSpriteExpansion;
    public Sprite productLEDSpriteExpansion;

    private List<Image> _productImages, _ledImages, _backgroundImages, _logoImages, _logoBottomImages;
    /// <summary>
    /// Stays false until SetExpansionState sets it, so the plain sprites are shown by default.
    /// </summary>
    private bool _expansionEnabled;

    public void SetImageLists(List<Image> productImages, List<Image> ledImages, List<Image> backgroundImages, List<Image> logoImages, List<Image> logoBottomImages)
    {
        _productImages = productImages;
        _ledImages = ledImages;
        _backgroundImages = backgroundImages;
        _logoImages = logoImages;
        _logoBottomImages = logoBottomImages;
    }

    public void SetDeviceType(SimDeviceType type)
    {
        deviceType = type;
    }

    /// <summary>With the expansion the expansion sprites are shown; with updateNow they are shown at once.</summary>
    public void SetExpansionState(bool expansionEnabled, bool updateNow)
    {
        _expansionEnabled = expansionEnabled;
        if (updateNow)
        {
            UpdateGraphicsToFitHandler();
        }
    }

    public void UpdateGraphicsToFitHandler()
    {
        // The expansion look needs productSpriteExpansion; without it the expansion flag is
        // ignored for every image.
        bool expansion = _expansionEnabled && productSpriteExpansion != null;
        Show(_productImages, expansion ? productSpriteExpansion : productSprite);
        // The LEDs use the expansion sprite only when both expansion sprites exist. For example,
        // with the flag on, a product expansion sprite set and no LED expansion sprite, the
        // product shows its expansion sprite but the LEDs keep productLEDSprite.
        Show(_ledImages, expansion && productLEDSpriteExpansion != null ? productLEDSpriteExpansion : productLEDSprite);
        Show(_backgroundImages, productBackgroundSprite);
        Show(_logoImages, productLogoSprite);
        Show(_logoBottomImages, productLogoBottomSprite);
        // This class only activates the model and never deactivates it.
        if (Use3DModel && ModelObject3D != null)
        {
            ModelObject3D.SetActive(true);
        }
    }

    private static void Show(List<Image> images, Sprite sprite)
    {
        foreach (Image image in images ?? new List<Image>())
        {
            image.sprite = sprite;
            // A null sprite hides the image instead of drawing an empty one.
            image.enabled = sprite != null;
        }
    }
}
