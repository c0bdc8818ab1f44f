/*
 * The field initializers give a new profile default entries: one colour pair per rotary,
 * RpmLedCount rev lights, and push-button and switch entries sized from the LED group constants.
 * XmlSerializer runs the parameterless constructor first, so any element a file leaves out keeps
 * these defaults. The wheel constructor replaces every array with one built from the wheel's
 * current state, reading modes from its CommunicationService, colours and rev settings from its
 * LedDataHolder, and clutch settings from its InputHolder. It copies colours into new LedColor
 * objects, so later changes on the wheel don't alter the snapshot.
 */
using System;
using System.Linq;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using UnityEngine;

namespace Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel
{
    /// <summary>
    /// A steering wheel profile as kept in an XML file: modes, clutch settings, LED colours and
    /// rev-light thresholds. The constructor that takes a wheel snapshots its settings, the
    /// mirror of RenroTorSteeringWheel.ApplyProfile.
    /// </summary>
    public class RenroTorSteeringWheelProfileXML
    {
        public Guid guid;
        /// <summary>
        /// Three entries, each holding the enum's zero value until the wheel constructor replaces
        /// the array with the modes the communication service holds.
        /// </summary>
        public AbsoluteEncoderMode[] rotaryModes = new AbsoluteEncoderMode[3];
        /// <summary>
        /// A new profile has one pair per rotary, while a snapshot holds one pair per LED of that
        /// encoder group.
        /// </summary>
        public LedColorPairXML[] rotaryLeds0 = { new LedColorPairXML() };
        public LedColorPairXML[] rotaryLeds1 = { new LedColorPairXML() };
        public LedColorPairXML[] rotaryLeds2 = { new LedColorPairXML() };
        public ClutchPaddle.WheelPaddleMode clutchModeLeft;
        public ClutchPaddle.WheelPaddleMode clutchModeRight;
        public byte clutchBitepointLeft;
        public byte clutchBitepointRight;
        /// <summary>
        /// Each default RpmLedXML has zero limits and fresh colours.
        /// </summary>
        public RpmLedXML[] rpmLeds = Enumerable.Range(0, SteeringWheelRpmLedGroup.RpmLedCount).Select(i => new RpmLedXML()).ToArray();
        public bool rpmValuesAutoOverride;
        public ShiftLightDropdownSettings shiftLightDropdownSetting;
        public bool pitLimiterEnabled;
        public bool useShiftLightColorsForOsp;
        public Color activeOSPColor;
        public LedColorPairXML[] pushButtonLeds = Enumerable.Range(0, SteeringWheelButtonLedGroup.PushButtonCount).Select(i => new LedColorPairXML()).ToArray();
        public PushButtonInfoXML[] pushButtonInfos = Enumerable.Range(0, SteeringWheelButtonLedGroup.PushButtonCount).Select(i => new PushButtonInfoXML()).ToArray();
        public LedColorPairXML[] switchLedsLeft = Enumerable.Range(0, SteeringWheelSwitchLedGroup.SwitchLedCount).Select(i => new LedColorPairXML()).ToArray();
        public LedColorPairXML[] switchLedsRight = Enumerable.Range(0, SteeringWheelSwitchLedGroup.SwitchLedCount).Select(i => new LedColorPairXML()).ToArray();
        /// <summary>
        /// Two rockers by default; a snapshot has one entry per mode the communication service
        /// reports.
        /// </summary>
        public RockerSwitchInfoXML[] rockerSwitchInfos = { new RockerSwitchInfoXML(), new RockerSwitchInfoXML() };

        public RenroTorSteeringWheelProfileXML()
        {
        }

        public RenroTorSteeringWheelProfileXML(RenroTorSteeringWheel wheel)
        {
            guid = wheel.currentProfileGuid;
            // ToArray makes a new array, so later mode changes on the wheel don't reach the
            // profile.
            rotaryModes = wheel.CommunicationService.RotaryModes.ToArray();
            SteeringWheelAbsoluteEncoderLedGroup[] encoders = wheel.LedDataHolder.GetAbsoluteEncoderGroups();
            // Indexes 0 to 2 need at least three encoder groups; with fewer, this throws
            // IndexOutOfRangeException.
            rotaryLeds0 = Pairs(encoders[0].Leds);
            rotaryLeds1 = Pairs(encoders[1].Leds);
            rotaryLeds2 = Pairs(encoders[2].Leds);

            // Element 0 fills the left fields and element 1 the right.
            ClutchPaddle[] clutchPaddles = wheel.InputHolder.GetClutchPaddles();
            clutchModeLeft = clutchPaddles[0].Mode;
            clutchModeRight = clutchPaddles[1].Mode;
            clutchBitepointLeft = clutchPaddles[0].BitePoint;
            clutchBitepointRight = clutchPaddles[1].BitePoint;

            // Limits are copied as they stand, so a blink limit of BlinkOff (255) is kept as 255.
            rpmLeds = wheel.LedDataHolder.GetRpmLedGroup().Leds.Select(led => new RpmLedXML
            {
                activeLimit = led.RpmActiveLimit,
                blinkLimit = led.RpmBlinkLimit,
                activeColor = new LedColor(led.ActiveColor.color),
                blinkColor = new LedColor(led.BlinkActiveColor.color)
            }).ToArray();
            // Stored under another name: the holder's ProfileOverridesSimControl.
            rpmValuesAutoOverride = wheel.LedDataHolder.ProfileOverridesSimControl;
            shiftLightDropdownSetting = wheel.LedDataHolder.ShiftLightDropdownSetting;
            pitLimiterEnabled = wheel.LedDataHolder.pitLimiterEnabled;
            useShiftLightColorsForOsp = wheel.LedDataHolder.useShiftLightColorsForOsp;
            activeOSPColor = wheel.LedDataHolder.ActiveOSPColor;

            // Built straight from the group's LEDs, so its length follows that group rather than
            // the PushButtonCount default.
            pushButtonLeds = wheel.LedDataHolder.GetPushButtonLedGroup().Leds.Select(led => new LedColorPairXML(led.activeColor, led.inactiveColor)).ToArray();
            pushButtonInfos = wheel.CommunicationService.PushButtonModes.Select(mode => new PushButtonInfoXML { mode = mode }).ToArray();
            SteeringWheelSwitchLedGroup[] switches = wheel.LedDataHolder.GetSwitchLedGroups();
            // Element 0 fills the left array and element 1 the right.
            switchLedsLeft = Pairs(switches[0].Leds);
            switchLedsRight = Pairs(switches[1].Leds);
            // Each rocker's mode is stored in modeMinus.
            rockerSwitchInfos = wheel.CommunicationService.RockerSwitchModes.Select(mode => new RockerSwitchInfoXML { modeMinus = mode }).ToArray();
        }

        /// <summary>
        /// Makes one new pair per LED, in the same order; an empty array gives an empty result.
        /// </summary>
        private static LedColorPairXML[] Pairs(SteeringWheelSwitchLed[] leds)
        {
            return leds.Select(led => new LedColorPairXML(led.activeColor, led.inactiveColor)).ToArray();
        }
    }
}
