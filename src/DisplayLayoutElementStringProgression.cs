/*
 * Tracks where a game data string sits in an ordered list and tells listeners whether it moved
 * forward. DataUpdated reads data[0]. Strings in stringsAlwaysFalse send false, a listed string at
 * a new index sends true when the index rose and false when it fell, and any other string changes
 * nothing. GetStringProgressionState answers the same question from the stored string and can also
 * move the stored index.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

public class DisplayLayoutElementStringProgression : DisplayLayoutElementBase
{
   /// <summary>
   /// Setup resets this to 0, so a first string found at index 0 raises no event.
   /// </summary>
   [SerializeField] private int currentStringIndex;
   private string currentString;
   [SerializeField] private bool newIndexHigherOrEquals;
   [SerializeField] private List<string> stringProgression;
   [SerializeField] private List<string> stringsAlwaysFalse;
   private List<Action<bool>> stringIndexChangedActions = new List<Action<bool>>();

   protected override void DataUpdated()
   {
      currentString = GameDataMediator.GetGameDataString(data[0]);
      if (stringsAlwaysFalse.Contains(currentString))
      {
          // Listeners get false on every update while the string stays in this list, not only when
          // it changes.
          ActionUtil.RunActionListWithArguments(stringIndexChangedActions, false);
          return;
      }
      if (stringProgression.Contains(currentString))
      {
         int index = stringProgression.IndexOf(currentString);
         if (index == currentStringIndex)
         {
            return;
         }
         // An equal index has already returned above, so this is true only for a strictly higher
         // index. For the list P, Q, R at index 0, R sends true and a later Q sends false.
         newIndexHigherOrEquals = index > currentStringIndex;
         
         ActionUtil.RunActionListWithArguments(stringIndexChangedActions, newIndexHigherOrEquals);
         
         currentStringIndex = index;

         currentString = stringProgression[currentStringIndex];
      }
   }

   protected override void Setup()
   {
      currentStringIndex = 0;
   }

   public void AddStringIndexChangedAction(Action<bool> action)
   {
      stringIndexChangedActions.Add(action);
   }

   public string GetCurrentString()
   {
      return currentString;
   }

   /// <summary>
   /// Once DataUpdated has stored a listed string, its index already matches and this returns true.
   /// Always-false strings and unlisted strings return false.
   /// </summary>
   public bool GetStringProgressionState()
   {
      if (stringsAlwaysFalse.Contains(currentString))
      {
         return false;
      }

      if (stringProgression.Contains(currentString))
      {
         int index = stringProgression.IndexOf(currentString);
         if (index == currentStringIndex)
         {
            return true;
         }
         newIndexHigherOrEquals = index > currentStringIndex;
         currentStringIndex = index;
         currentString = stringProgression[currentStringIndex];
         return newIndexHigherOrEquals;
      }

      return false;
   }
}
