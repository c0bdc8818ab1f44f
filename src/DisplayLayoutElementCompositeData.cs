/*
 * Serializable group data: a list of child elements, each paired with a flag that allows color
 * changes, and a color list whose first entry serves as the group's single color. Init fills an
 * empty color list with the brightest child color. SetColor and SetColorList store colors and
 * forward them only to flagged children, and both getters fall back to black when no color exists.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.RenroTorDevices.XML;
using UnityEngine;

[System.Serializable]
public class DisplayLayoutElementCompositeData
{
   [SerializeField] private List<SerializableKeyValuePair<DisplayLayoutElementBase, bool>> layoutElementsColorChangeAllowed;
   [SerializeField] private List<Color> elementColors;

   public void Init()
   {
      FindColorMostLikelyToBeElementColorIfNoneDefined();
   }

   /// <summary>
   /// Picks the child color with the highest HSV value, looking at flagged and unflagged children
   /// alike. The search starts from black, and a tie keeps the earlier child. For values 0.3, 0.8
   /// and 0.8 the first 0.8 color is kept; with no children, or only black ones, black is stored.
   /// </summary>
   private void FindColorMostLikelyToBeElementColorIfNoneDefined()
   {
      if (elementColors.Count == 0)
      {
         Color colorToSet = Color.black;
         foreach (SerializableKeyValuePair<DisplayLayoutElementBase, bool> kvp in layoutElementsColorChangeAllowed)
         {
            Color currentColor = kvp.Key.GetColor();
            Color.RGBToHSV(currentColor, out float hue1, out float sat1, out float val1);
            Color.RGBToHSV(colorToSet, out float hue2, out float sat2, out float val2);

            if (val2 < val1)
            {
               colorToSet = currentColor;
            }
         }
         elementColors.Add(colorToSet);
      }
   }
   
   public void SetColor(Color colorToSet)
   {
      //always keep 1 backup color just the means
      if (elementColors.Count == 0)
      {
         elementColors.Add(colorToSet);
      }
      
      // Only slot 0 is overwritten, so any further pattern colors stay in the list.
      elementColors[0] = colorToSet;
      foreach (SerializableKeyValuePair<DisplayLayoutElementBase, bool> kvp in layoutElementsColorChangeAllowed)
      {
         if (kvp.Val)
         {
            kvp.Key.SetColor(elementColors[0]);
         }
      }
   }

   public void SetColorList(List<Color> colorsToSet)
   {
      // Stores the caller's list itself, and flagged children receive that same list instance.
      elementColors = colorsToSet;
      foreach (SerializableKeyValuePair<DisplayLayoutElementBase, bool> kvp in layoutElementsColorChangeAllowed)
      {
         if (kvp.Val)
         {
            kvp.Key.SetColorWithList(elementColors);
         }
      }
   }

   public Color GetColor()
   {
      if (elementColors.Count > 0)
      {
         return elementColors[0];
      }
      else
      {
         return Color.black;
      }
   }

   public List<Color> GetColorList()
   {
      if (elementColors.Count == 0)
      {
        // This one-black list is built anew on each call and never stored, so elementColors stays
        // empty.
        return new List<Color>{Color.black}; 
      }
      else
      {
         return elementColors;
      }
   }
   
   public List<DisplayLayoutElementBase> GetLayoutElements()
   {
      List<DisplayLayoutElementBase> list = new List<DisplayLayoutElementBase>();
      foreach (SerializableKeyValuePair<DisplayLayoutElementBase, bool> kvp in layoutElementsColorChangeAllowed)
      {
         list.Add(kvp.Key);
      }

      return list;
   }
}
