/*
 * Writes data[0] into a TextMeshPro label, either as the game string or as a float formatted with
 * a set number of decimals, and lets the label's color be set.
 */
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using TMPro;
using UnityEngine;

public class DisplayLayoutElementText : DisplayLayoutElementBase
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private bool getRawNumber;
    [SerializeField] private int decimals;

    private string decimalString = "N0";
   protected override void DataUpdated()
   {
      if (getRawNumber)
      {
         text.text = GameDataMediator.GetGameDataFloat(data[0]).ToString(decimalString);
      }
      else
      {
         text.text = GameDataMediator.GetGameDataString(data[0]);
      }
   }

   protected override void Setup()
   {
      if (text == null)
      {
         text = GetComponent<TextMeshProUGUI>();
         if (text == null)
         {
            Debug.LogError("DisplayLayoutElementText- No text element found, disabling gameObject");
            gameObject.SetActive(false);
         }
      }

      // The "N" format uses the current culture and adds group separators, so with 2 decimals
      // under an English culture 1234.5 shows as "1,234.50".
      decimalString = "N" + decimals;
   }

   public override void SetColor(Color color)
   {
      text.color = color;
   }
}
