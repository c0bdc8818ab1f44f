using System;
using System.Collections.Generic;
using UnityEngine;

namespace Race_Hub_Scripts.RenroTorDevices.XML
{
    /// <summary>A registered display element: its saved data and the calls that control it.</summary>
    public class DisplayLayoutElementIdentifier
    {
        public DisplayLayoutElementIdentifierSerializables Serializables = new DisplayLayoutElementIdentifierSerializables();
        public string overrideName;
        public Action<bool> setStateAction;
        public Action<bool> setStateTempAction;
        public Action<bool, float> overrideDataAction;
        public Action<List<Color>> setColorAction;
        public Action stopEffectAction;
    }
}
