/*
 * Serializable record of the default profile's id, saved as indented JSON.
 */
using System;
using UnityEngine;


[Serializable]
public class ProfileInfo
{
    [SerializeField]
    public string defaultProfileID;

    public string ToJson()
    {
        return JsonUtility.ToJson(this, true);
    }
}
