using System;
using System.Collections.Generic;
using Race_Hub_Scripts.RenroTorDevices.XML;
using UnityEngine.Localization;

namespace ServicesAndManagers
{
    /// <summary>
    /// The localized name of each value of an enum. A value without one reads as its enum name.
    /// </summary>
    [Serializable]
    public class EnumLocalizer<TEnum> where TEnum : Enum
    {
        public List<SerializableKeyValuePair<TEnum, LocalizedString>> localizedStrings;

        public string GetLocalizedStringToString(TEnum value)
        {
            foreach (SerializableKeyValuePair<TEnum, LocalizedString> pair in localizedStrings)
            {
                if (pair.Key.Equals(value))
                {
                    return pair.Val.GetLocalizedString();
                }
            }

            return value.ToString();
        }
    }
}
