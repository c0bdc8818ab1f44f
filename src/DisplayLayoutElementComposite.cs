/*
 * Makes one element stand for a group by forwarding all color calls to a
 * DisplayLayoutElementCompositeData. Setup must run first so that the data can choose a fallback
 * color when none is set. Active-state changes and override starts and ends are passed to every
 * child through SetStateTemp and OverrideTest.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisplayLayoutElementComposite : DisplayLayoutElementBase
{
   [SerializeField] DisplayLayoutElementCompositeData compositeElements;
   protected override void Setup()
   {
      compositeElements.Init();
   }

   protected override void DataUpdated()
   {
      
   }

   public override void SetColor(Color color)
   {
      compositeElements.SetColor(color);
   }

   public override void SetColorWithList(List<Color> color)
   {
      compositeElements.SetColorList(color);
   }

   public override List<Color> GetColorPattern()
   {
      return compositeElements.GetColorList();
   }

   public override Color GetColor()
   {
      return compositeElements.GetColor();
   }

   protected override void ObjectStateChanged()
   {
      // GetLayoutElements builds a new list on each call and includes children whose color changes
      // are turned off, so state changes reach all of them.
      foreach (DisplayLayoutElementBase element in compositeElements.GetLayoutElements())
      {
         element.SetStateTemp(active);
      }
   }

   protected override void OverrideStateEnd()
   {
      foreach (DisplayLayoutElementBase element in compositeElements.GetLayoutElements())
      {
         element.OverrideTest(false);
      }
   }

   protected override void OverrideStateStart(float timeToOverride)
   {
      foreach (DisplayLayoutElementBase element in compositeElements.GetLayoutElements())
      {
         element.OverrideTest(true, timeToOverride);
      }
   }
}
