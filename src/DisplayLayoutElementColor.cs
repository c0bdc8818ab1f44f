/*
 * Colors a set of layout elements from game data. On each data update the bound identifiers are
 * read according to dataType, and one of two configured style colors, a blend of them, or a
 * string-matched color is chosen. Bool data picks color2 when any identifier is true. Float data,
 * and string data that parses as a number, is normalized between the min and max factors; DEFAULT
 * switches colors at a factor of 0.5, and NORMALIZEDLINEAR blends the two colors in HSV. The
 * chosen color is pushed to every listed element through SetColor, and Setup starts them all on
 * color1.
 */
using System.Collections.Generic;
using System.Globalization;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.UI;

public class DisplayLayoutElementColor : DisplayLayoutElementBase
{
   /// <summary>
   /// Every element in this list receives the same color on each change.
   /// </summary>
   [SerializeField] private List<DisplayLayoutElementBase> layoutElements;
   [SerializeField] private DisplayLayoutColorDataType dataType;
   [SerializeField] private DisplayLayoutColorInterpType mode;
   [SerializeField] private ColorStyleNamesDisplay color1;
   [SerializeField] private ColorStyleNamesDisplay color2;
   /// <summary>
   /// Together with normalizationFactorMax, sets the range that NormalizationUtil maps the data
   /// value onto to get the blend factor.
   /// </summary>
   [SerializeField] private float normalizationFactorMin;
   [SerializeField] private float normalizationFactorMax;
   [SerializeField] private DisplayColorStringMatch stringMatcher;

   protected override void DataUpdated()
   {
      // Float and String read only data[0], while Bool reads every identifier; a dataType outside
      // these three cases leaves the colors unchanged.
      switch (dataType)
      {
         case DisplayLayoutColorDataType.Bool:
            SetColorWithBool();
            break;
         case DisplayLayoutColorDataType.Float:
            SetColorWithFloat(GameDataMediator.GetGameDataFloat(this.data[0]));
            break;
         case DisplayLayoutColorDataType.String:
            SetColorWithString(GameDataMediator.GetGameDataString(this.data[0]));
            break;
      }
   }

   protected override void Setup()
   {
      SetColors(color1);
   }

   private void SetColors(ColorStyleNamesDisplay color)
   {
      foreach (DisplayLayoutElementBase layoutElement in layoutElements)
      {
         layoutElement.SetColor(ColorStyleUtil.GetDisplayColorFromStyle(color));
      }
   }
   
   private void SetColorsDirect(Color color)
   {
      foreach (DisplayLayoutElementBase layoutElement in layoutElements)
      {
         layoutElement.SetColor(color);
      }
   }

   private void SetColorWithBool()
   {
      bool state = false;
      // The first true identifier ends the search; an empty data list leaves state false, which
      // gives color1.
      foreach (GameDataIdentifier identifier in data)
      {
         if (GameDataMediator.GetGameDataBool(identifier))
         {
            state = true;
            break;
         }
      }

      if (state)
      {
         SetColors(color2);
      }
      else
      {
         SetColors(color1);
      }
   }
   
   private void SetColorWithString(string str)
   {
      bool convertToNumber = false;
      // COLORSTRINGMATCH matches the raw text and leaves convertToNumber false, so that text is
      // never parsed as a number.
      switch (mode)
      {
         case DisplayLayoutColorInterpType.DEFAULT:
            convertToNumber = true;
            break;
         case DisplayLayoutColorInterpType.NORMALIZEDLINEAR:
            convertToNumber = true;
            break;
         case DisplayLayoutColorInterpType.COLORSTRINGMATCH:
            SetColors(stringMatcher.GetMatch(str));
            break;
      }

      // The game data writes its numbers with a dot whatever the culture; text that is no number
      // leaves the colors as they are.
      if (convertToNumber && float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatValue))
      {
         SetColorWithFloat(floatValue);
      }
   }
   
   private void SetColorWithFloat(float value)
   {
      float factor = NormalizationUtil.GetNormalizedValue(value, normalizationFactorMin, normalizationFactorMax);
      switch (mode)
      {
         case DisplayLayoutColorInterpType.DEFAULT:
            // A factor of 0.8 gives color1; a factor of exactly 0.5 or below gives color2.
            if (factor > 0.5f)
            {
               SetColors(color1);
            }
            else
            {
               SetColors(color2);
            }
            break;
         case DisplayLayoutColorInterpType.NORMALIZEDLINEAR:
            SetColorLerpSmoothWithFloat(value, factor);
            break;
         case DisplayLayoutColorInterpType.COLORSTRINGMATCH:
            // "N0" with the invariant culture rounds to a whole number with comma group
            // separators, so 1234.6 becomes "1,235"; matcher keys must be written in that form.
            SetColors(stringMatcher.GetMatch(value.ToString("N0", CultureInfo.InvariantCulture)));
            break;
      }
   }

   private void SetColorLerpSmoothWithFloat(float value, float lerpFactor)
   {
      Color firstColor = ColorStyleUtil.GetDisplayColorFromStyle(color1);
      Color secondColor = ColorStyleUtil.GetDisplayColorFromStyle(color2);

      // The blend runs in HSV. Mathf.Lerp clamps the factor to 0..1, so values outside the range
      // give the end colors. Hue is blended straight, not around the color wheel, so hues 0.9 and
      // 0.1 at a factor of 0.5 give 0.5.
      Color.RGBToHSV(firstColor, out float firstHue, out float firstSat, out float firstVal);
      Color.RGBToHSV(secondColor, out float secondHue, out float secondSat, out float secondVal);

      float newHue = Mathf.Lerp(firstHue, secondHue, lerpFactor);
      float newSat = Mathf.Lerp(firstSat, secondSat, lerpFactor);
      float newVal = Mathf.Lerp(firstVal, secondVal, lerpFactor);

      Color color = Color.HSVToRGB(newHue, newSat, newVal);
      SetColorsDirect(color);
   }
}
