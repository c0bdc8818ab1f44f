/*
 * Stores a color list given through SetColorWithList and returns it from GetColorPattern; data
 * updates and Setup do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisplayLayoutElementColorPattern : DisplayLayoutElementBase
{
   [SerializeField] private List<Color> colorPattern;
   protected override void DataUpdated()
   {
      
   }

   protected override void Setup()
   {

   }

   public override void SetColorWithList(List<Color> color)
   {
      // Keeps the caller's list itself, not a copy.
      colorPattern = color;
   }

   public override List<Color> GetColorPattern()
   {
      return colorPattern;
   }
}
