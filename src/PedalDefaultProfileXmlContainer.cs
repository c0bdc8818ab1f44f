/*
 * Holds a serialized pedal identifier, GUID text and default profile XML, returning that profile
 * stamped with the identifier's class, manufacturer and GUID.
 */
using System;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.RenroTorDevices.XML.Pedals;
using UnityEngine;

[Serializable]
public class PedalDefaultProfileXmlContainer {
    [SerializeField]
    private RenroTorPedalIdentifier identifier;

    [SerializeField]
    public string guidStr;

    [SerializeField]
    private RenroTorPedalProfileXML profileXML;

    public RenroTorPedalProfileXML ProfileXML {
        get {
            // Writes the identifier's values into the stored profile on every read before
            // returning it.
            profileXML.DeviceClass = identifier.DeviceClass;
            profileXML.DeviceManufacturer = identifier.DeviceManufacturer;
            profileXML.guid = Guid;
            return profileXML;
        }
    }

    public RenroTorPedalIdentifier Identifier {
        get { return identifier; }
    }

    public Guid Guid {
        // Parses guidStr on each read; malformed or null text makes Guid.Parse throw.
        get { return Guid.Parse(guidStr); }
    }

    public string GetDefaultFileName(RenroTorPedal pedal) {
        return "Base " + pedal.GetDeviceName() + " Profile.xml";
    }
}
