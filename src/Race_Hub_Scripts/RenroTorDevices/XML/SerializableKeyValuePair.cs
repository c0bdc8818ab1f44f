using System;

namespace Race_Hub_Scripts.RenroTorDevices.XML
{
    /// <summary>
    /// A key and value pair that Unity's serializer and JsonUtility keep, so it can stand in
    /// inspector lists where a dictionary cannot. A class, so entries can be changed in place.
    /// </summary>
    [Serializable]
    public class SerializableKeyValuePair<TKey, TVal>
    {
        public TKey Key;
        public TVal Val;

        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(TKey key, TVal val)
        {
            Key = key;
            Val = val;
        }
    }
}
