using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

/// <summary>The images of a device's product panel: product, LEDs, background and logos.</summary>
[Serializable]
public class ProductGraphicsImageTargets
{
    public List<Image> productImages = new List<Image>();
    public List<Image> ProductLEDImages = new List<Image>();
    public List<Image> productBackgroundImages = new List<Image>();
    public List<Image> productLogoImages = new List<Image>();
    public List<Image> productLogoBottomImages = new List<Image>();

    /// <summary>Every image loses its sprite and is hidden.</summary>
    public void ClearAllGraphics()
    {
        foreach (Image image in productImages.Concat(ProductLEDImages).Concat(productBackgroundImages).Concat(productLogoImages).Concat(productLogoBottomImages))
        {
            image.sprite = null;
            image.enabled = false;
        }
    }
}
