using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AwesomeCharts;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.DataObjects;
using QuavaVex.RenroTorDevices.Devices.Pedals;

namespace Race_Hub_Scripts.RenroTorDevices.XML.Pedals
{
    /// <summary>
    /// A pedal profile as kept in an XML file: deadzones and map of each axis, the brake's
    /// calibration max and whether the maps are on. The constructor that takes a pedal snapshots
    /// its settings, the mirror of RenroTorPedal.ApplyProfile.
    /// </summary>
    [Serializable]
    public class RenroTorPedalProfileXML
    {
        public Guid guid;
        public SimDeviceClass DeviceClass;
        public SimDeviceManufacturer DeviceManufacturer;
        public PedalAxisXML throttle = new PedalAxisXML();
        public PedalAxisXML brake = new PedalAxisXML();
        public PedalAxisXML clutch = new PedalAxisXML();
        public PedalMapDataXML throttleMapData = new PedalMapDataXML();
        public PedalMapDataXML brakeMapData = new PedalMapDataXML();
        public PedalMapDataXML clutchMapData = new PedalMapDataXML();
        public ushort brakeCalibrationMax = ushort.MaxValue;
        public bool pedalMapToggleState;

        [XmlIgnore]
        public Dictionary<PedalPin, PedalMapDataXML> DictPedalMapData => new Dictionary<PedalPin, PedalMapDataXML>
        {
            { PedalPin.Throttle, throttleMapData },
            { PedalPin.Brake, brakeMapData },
            { PedalPin.Clutch, clutchMapData }
        };

        public RenroTorPedalProfileXML()
        {
        }

        public RenroTorPedalProfileXML(RenroTorPedal pedal)
        {
            guid = pedal.currentProfileGuid;
            SetSettingsFromPedal(pedal);
        }

        /// <summary>
        /// Copies the pedal's settings into this profile, keeping its guid. A map the pedal holds no
        /// graph points for (none edited or applied yet) is kept.
        /// </summary>
        public void SetSettingsFromPedal(RenroTorPedal pedal)
        {
            DeviceClass = pedal.GetDeviceIdentifier().DeviceClass;
            DeviceManufacturer = pedal.GetDeviceIdentifier().DeviceManufacturer;

            AnalogPin[] pins = pedal.analogSettings.AnalogPins;
            throttle = Axis(pins[(int)PedalPin.Throttle]);
            brake = Axis(pins[(int)PedalPin.Brake]);
            clutch = Axis(pins[(int)PedalPin.Clutch]);
            throttleMapData = MapData(pins[(int)PedalPin.Throttle], throttleMapData);
            brakeMapData = MapData(pins[(int)PedalPin.Brake], brakeMapData);
            clutchMapData = MapData(pins[(int)PedalPin.Clutch], clutchMapData);
            brakeCalibrationMax = (ushort)pins[(int)PedalPin.Brake].CalibrationMax;
            pedalMapToggleState = pins.Any(pin => pin.ResponseCurveActive);
        }

        private static PedalAxisXML Axis(AnalogPin pin)
        {
            return new PedalAxisXML { deadzoneMinimum = pin.DeadzoneMinPercent, deadzoneMaximum = pin.DeadzoneMaxPercent };
        }

        private static PedalMapDataXML MapData(AnalogPin pin, PedalMapDataXML current)
        {
            List<LineEntry> entries = pin.responseCurveUiData;
            return entries == null ? current : new PedalMapDataXML(entries);
        }
    }
}
