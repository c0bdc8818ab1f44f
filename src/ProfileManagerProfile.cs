/*
 * Holds one profile: an id, a display name, a list of T entries, one K object and enum-keyed
 * booleans stored as string pairs, all written together as indented JSON by ToJson.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using Race_Hub_Scripts.RenroTorDevices.XML;
using UnityEngine;

[Serializable]
public class ProfileManagerProfile<T, K> where T : class where K: class
{
    [SerializeField]
    public string id;
    [SerializeField]
    public string name = "Default";
    [SerializeField]
    public List<SerializableKeyValuePair<string, bool>> boolKeys = new List<SerializableKeyValuePair<string, bool>>();
    [SerializeField]
    private List<T> _profileSerializables;
    [SerializeField]
    private K _profileSerializablesSingle;

    public ProfileManagerProfile()
    {
        // Each constructed profile gets a fresh GUID string as its id.
        id = Guid.NewGuid().ToString();
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this, true);
    }

    public void ReplaceSerializables(List<T> newSerializables)
    {
        // Stores the caller's reference, so later changes to that list show up in this profile.
        _profileSerializables = newSerializables;
    }
    public void ReplaceSerializablesSingle(K newSerializablesSingle)
    {
        _profileSerializablesSingle = newSerializablesSingle;
    }

    public List<T> GetSerializables()
    {
        return _profileSerializables;
    }
    public K GetSerializablesSingle()
    {
        return _profileSerializablesSingle;
    }

    public void AddOrUpdateBoolKey<T0>(T0 identifier, bool state)  where T0: Enum
    {
        // Keys are the enum member's name, so members of different enum types with the same name
        // share one entry. An existing entry is updated in place; otherwise a new one is appended.
        string stringIdentifier = identifier.ToString();
        foreach (var serializableKeyValuePair in boolKeys)
        {
            if(serializableKeyValuePair.Key != stringIdentifier) continue;
            serializableKeyValuePair.Val = state;
            return;
        }
        var pair = new SerializableKeyValuePair<string, bool>
        {
            Key = identifier.ToString(),
            Val = state
        };
        boolKeys.Add(pair);
    }

    public bool GetBoolKey<T0>(T0 identifier) where T0: Enum
    {
        string stringIdentifier = identifier.ToString();
        foreach (var serializableKeyValuePair in boolKeys)
        {
            if (serializableKeyValuePair.Key == stringIdentifier) return serializableKeyValuePair.Val;
        }
        // A missing key is reported and read as false.
        ErrorInformer.AddErrorWithTrace("no valid enum Keys");
        return false;
    }
}
