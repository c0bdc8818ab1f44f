using System;
using System.Collections.Generic;
using QuavaVex.RenroTorDevices;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

namespace Race_Hub_Scripts.RenroTorDevices.XML
{
    /// <summary>What an LED profile keeps of one display element: its name, device, kind, state, colours and game data.</summary>
    [Serializable]
    public class DisplayLayoutElementIdentifierSerializables
    {
        public string name;
        public SimDeviceType SimDeviceType;
        public DisplayLayoutElementType DisplayLayoutElementType;
        public bool state;
        public List<Color> Color = new List<Color>();
        public List<GameDataIdentifier> GameDataIdentifiers = new List<GameDataIdentifier>();
    }
}
