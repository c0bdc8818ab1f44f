using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.StatusHolders;
using Race_Hub_Scripts.RenroTorDevices.XML;

namespace Assets.Race_Hub_Scripts.Utils
{
    /// <summary>
    /// Dictionaries from serialized pairs, and dictionaries keyed by an enum whose values are bit
    /// indexes: filling them, and moving bits between them and bitfields.
    /// </summary>
    public static class DictionaryUtil
    {
        /// <summary>A dictionary with every value of the key enum, each with a new TValue.</summary>
        public static TDictionary PopulateNewWithDefault<TDictionary, TKey, TValue>() where TDictionary : IDictionary<TKey, TValue>, new() where TKey : Enum where TValue : new()
        {
            var dictionary = new TDictionary();
            foreach (TKey key in Enum.GetValues(typeof(TKey)))
            {
                dictionary[key] = new TValue();
            }
            return dictionary;
        }

        /// <summary>A dictionary of the serialized pairs; a later pair with the same key wins.</summary>
        public static Dictionary<TKey, TValue> FromSerializableKeyValueList<TKey, TValue>(List<SerializableKeyValuePair<TKey, TValue>> pairs)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            foreach (SerializableKeyValuePair<TKey, TValue> pair in pairs)
            {
                dictionary[pair.Key] = pair.Val;
            }
            return dictionary;
        }

        public static void SetStatusHoldersForDict<TKey>(IDictionary<TKey, StatusHolderBool> dictionary, uint bitfield) where TKey : Enum
        {
            foreach (KeyValuePair<TKey, StatusHolderBool> pair in dictionary)
            {
                pair.Value.Status = (bitfield & (1u << Convert.ToInt32(pair.Key))) != 0;
            }
        }

        public static uint ConvertStatusHolderDictToBitfield<TKey>(IDictionary<TKey, StatusHolderBool> dictionary) where TKey : Enum
        {
            uint bitfield = 0;
            foreach (KeyValuePair<TKey, StatusHolderBool> pair in dictionary)
            {
                bitfield |= pair.Value.Status ? 1u << Convert.ToInt32(pair.Key) : 0;
            }
            return bitfield;
        }

        public static void ConvertBitfieldToBooleansForDict<TKey>(IDictionary<TKey, bool> dictionary, uint bitfield) where TKey : Enum
        {
            foreach (TKey key in new List<TKey>(dictionary.Keys))
            {
                dictionary[key] = (bitfield & (1u << Convert.ToInt32(key))) != 0;
            }
        }
    }
}
