/*
 * Pairs a pedal profile XML object with the path it belongs to; both are fixed at construction and
 * exposed read-only.
 */
using System;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.RenroTorDevices.XML.Pedals;
using UnityEngine;

[Serializable]
public class PedalProfileXmlContainer {
    /// <summary>
    /// Not marked SerializeField, so Unity serialization skips these private fields.
    /// </summary>
    private RenroTorPedalProfileXML _profileXML;
    private string _profilePath;

    public RenroTorPedalProfileXML ProfileXML {
        get { return _profileXML; }
    }

    public string ProfilePath {
        get { return _profilePath; }
    }

    public PedalProfileXmlContainer(RenroTorPedalProfileXML profileXML, string profilePath) {
        _profileXML = profileXML;
        _profilePath = profilePath;
    }
}
