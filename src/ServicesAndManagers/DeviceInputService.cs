/*
 * Turns a DeviceInputType request into a float by reading from one of three device objects, which
 * other code registers through the static setters at the end of the class. Awake builds the lookup
 * from input type to device category by matching names. GetDeviceInput uses that lookup to pass
 * the request to the pedal, wheelbase or steering-wheel handler. Every handler returns 0 while its
 * device is unset. The steering-wheel handlers choose an element by index and a sub-input by the
 * secondary selector, then return 1 or 0. Awake must have run on the Instance before
 * GetDeviceInput is called.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.RenroTorDevices.Devices;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using UnityEngine;
using RenroTorDevices = QuavaVex.RenroTorDevices;
using Wheelbase = Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase;

namespace ServicesAndManagers
{
    public class DeviceInputService : SingletonMonoBehaviour<DeviceInputService>
    {
        [SerializeField] private List<SerializableEnumPair<DeviceInputType, RenroTorDevices.SimDeviceType>>
            deviceInputTypeToDeviceTypeMap;

        /// <summary>
        /// Filled only in Awake. An input type with no matching device name gets no entry here, so
        /// looking it up in GetDeviceInput throws KeyNotFoundException.
        /// </summary>
        private Dictionary<DeviceInputType, RenroTorDevices.SimDeviceType> _dictDeviceInputTypeToDeviceTypeMap;

        /// <summary>
        /// These fields are static so the static handlers can read them and the setters can be
        /// called before the instance exists. Null means no device is registered, and the matching
        /// handler then returns 0.
        /// </summary>
        private static RenroTorPedal _renroTorPedal;
        private static RenroTorSteeringWheel _renroTorSteeringWheel;
        private static Assets.Race_Hub_Scripts.RenroTorDevices.RenroTorWheelbase _renroTorWheelbase;

        void Awake()
        {
            // Enum.GetNames and Enum.GetValues list members in the same order, so the same index
            // picks the matching name and value below.
            var deviceTypeNames = Enum.GetNames(typeof(RenroTorDevices.SimDeviceType));
            Array deviceTypes = Enum.GetValues(typeof(RenroTorDevices.SimDeviceType));
            _dictDeviceInputTypeToDeviceTypeMap = new Dictionary<DeviceInputType, RenroTorDevices.SimDeviceType>();
            foreach (DeviceInputType item in Enum.GetValues(typeof(DeviceInputType)))
            {
                bool foundMatch = false;
                for (int index = 0; index < deviceTypeNames.Length; index++)
                {
                    string deviceTypeName = deviceTypeNames[index];
                    // The match is a substring test on the names. For example, an input type named
                    // PedalBrake contains Pedal, so it maps to that device type. If several device
                    // type names match, the first one in enum order wins.
                    if (item.ToString().Contains(deviceTypeName))
                    {
                        _dictDeviceInputTypeToDeviceTypeMap[item] =
                            (RenroTorDevices.SimDeviceType) deviceTypes.GetValue(index);
                        foundMatch = true;
                        break;
                    }
                }

                // An unmatched input type is only logged. Lookups for it fail later in
                // GetDeviceInput.
                if (foundMatch == false)
                {
                    Debug.LogError($"No Sim Device Type found for Device Input Type {item}");
                }
            }
        }

        /// <summary>
        /// The default buttonIndex of -1 fails the steering-wheel range checks, which log an error
        /// and return 0. Pedal and wheelbase inputs ignore both indexes. A category outside the
        /// three cases returns 0.
        /// </summary>
        public static float GetDeviceInput(DeviceInputType inputType, int buttonIndex = -1,
            SelectorIndicatorIdentifierInput secondaryIndex = SelectorIndicatorIdentifierInput.BUTTON)
        {
            // Throws if Instance is null or if Awake has not filled the dictionary yet.
            switch (Instance._dictDeviceInputTypeToDeviceTypeMap[inputType])
            {
                case RenroTorDevices.SimDeviceType.SteeringWheel:
                    return GetSteeringWheelInput(inputType, buttonIndex, secondaryIndex);
                case RenroTorDevices.SimDeviceType.Wheelbase:
                    return GetWheelbaseInput(inputType);
                case RenroTorDevices.SimDeviceType.Pedal:
                    return GetPedalInput(inputType);
            }

            return 0;
        }

        private static float GetPedalInput(DeviceInputType inputType)
        {
            if (_renroTorPedal == null)
            {
                return 0;
            }

            PedalPin pin;
            // Any input type other than brake or clutch reads the Throttle pin.
            switch (inputType)
            {
                case DeviceInputType.PedalBrake:
                    pin = PedalPin.Brake;
                    break;
                case DeviceInputType.PedalClutch:
                    pin = PedalPin.Clutch;
                    break;
                default:
                    pin = PedalPin.Throttle;
                    break;
            }

            // Reads the pin's gamepad field and scales it by NormalizationUtil against the range 0
            // to 65535.
            return NormalizationUtil.GetNormalizedValue(_renroTorPedal.GetPedalInputHolder(pin).gamepad, 0, 65535);
        }

        /// <summary>
        /// Returns the response-curve value when that pin has a curve active, otherwise the
        /// deadzone value. Needs _renroTorPedal to be set, since the settings are read from it.
        /// </summary>
        private static int GetPedalInputFromInputHolder(PedalInputHolder pedalInputHolder, PedalPin pin)
        {
            // The pin's underlying integer is used as the index into AnalogPins, so the PedalPin
            // values must line up with that array's order.
            if (_renroTorPedal.AnalogSettings.AnalogPins[(int) pin].ResponseCurveActive)
            {
                return pedalInputHolder.responseCurve;
            }

            return pedalInputHolder.deadzone;
        }

        private static float GetWheelbaseInput(DeviceInputType inputType)
        {
            if (_renroTorWheelbase == null)
            {
                return 0;
            }

            switch (inputType)
            {
                case DeviceInputType.WheelbaseAngle:
                    //Normalized between 0 and 1
                    int maxAngle =
                        _renroTorWheelbase.GetProfileSetting(_renroTorWheelbase.CurrentProfile,
                            Wheelbase.WheelbaseProfileSettings.addr_max_angle);
                    // The angle is centred on 0.5 and clamped to 0..1. For example, with a max
                    // angle of 900 an input of 225 gives 225/900 + 0.5 = 0.75, and -450 or less
                    // gives 0.
                    return Mathf.Clamp((float) _renroTorWheelbase.InputActual / maxAngle + 0.5f, 0, 1);

                case DeviceInputType.WheelbaseTorque:
                    //Normalized between 0 and 1
                    int currentTorque = Math.Abs(_renroTorWheelbase.CurrentTorque);
                    // Only the magnitude between 20 and 4000 is mapped, with sigmoid scaling.
                    return NormalizationUtil.GetNormalizedValue(currentTorque, 20, 4000, useSigmoidScaling: true);
            }

            return 0;
        }

        private static float GetSteeringWheelInput(DeviceInputType inputType, int index,
            SelectorIndicatorIdentifierInput secondaryIndex)
        {
            if (_renroTorSteeringWheel == null)
            {
                return 0;
            }

            // Input types that belong to other devices fall through and return 0.
            switch (inputType)
            {
                case DeviceInputType.SteeringWheelButton:
                    return GetButtonInput(index);
                case DeviceInputType.SteeringWheelClutch:
                    return GetClutchInput(index);
                case DeviceInputType.SteeringWheelRockerSwitch:
                    return GetRockerSwitchInput(index, secondaryIndex);
                case DeviceInputType.SteeringWheelThumbEncoder:
                    return GetThumbEncoderInput(index, secondaryIndex);
                case DeviceInputType.SteeringWheelKinkySwitch:
                    return GetKinkySwitchInput(index, secondaryIndex);
                case DeviceInputType.SteeringWheelRotary:
                    return GetRotaryInput(index, secondaryIndex);
            }

            return 0;
        }

        private static float GetButtonInput(int index)
        {
            PushButton[] buttons = _renroTorSteeringWheel.InputHolder.GetButtons();
            // An out-of-range index is reported to ErrorInformer with a trace and reads as 0, the
            // same as a released button. The steering-wheel handlers below use the same pattern.
            if (index < 0 || index >= buttons.Length)
            {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for button input");
                return 0;
            }

            return buttons[index].Pressed ? 1 : 0;
        }

        private static float GetClutchInput(int index)
        {
            ClutchPaddle[] clutches = _renroTorSteeringWheel.InputHolder.GetClutchPaddles();
            if (index < 0 || index >= clutches.Length)
            {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for clutch input");
                return 0;
            }

            ClutchPaddle clutch = clutches[index];
            // A paddle in Button mode reports only pressed or released. In any other mode its raw
            // hid value is scaled from 0..65535 without sigmoid scaling.
            if (clutch.Mode == ClutchPaddle.WheelPaddleMode.Button)
            {
                //Output as binary
                return clutch.buttonPressed ? 1 : 0;
            }

            return NormalizationUtil.GetNormalizedValue(clutch.hidValue, 0, 65535, useSigmoidScaling: false);
        }

        private static float GetRockerSwitchInput(int index, SelectorIndicatorIdentifierInput secondaryIndex)
        {
            RockerSwitch[] rockerSwitches = _renroTorSteeringWheel.InputHolder.GetRockerSwitches();
            if (index < 0 || index >= rockerSwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for rocker switch input");
                return 0;
            }

            RockerSwitch rockerSwitch = rockerSwitches[index];
            var pressed = false;
            // BUTTON reads the minus side and BUTTON2 the plus side. Any other selector leaves
            // pressed false and returns 0.
            switch (secondaryIndex)
            {
                case SelectorIndicatorIdentifierInput.BUTTON:
                    pressed = rockerSwitch.pressedMinus;
                    break;

                case SelectorIndicatorIdentifierInput.BUTTON2:
                    pressed = rockerSwitch.pressedPlus;
                    break;
            }

            return pressed ? 1 : 0;
        }

        private static float GetThumbEncoderInput(int index, SelectorIndicatorIdentifierInput secondaryIndex)
        {
            IncrementalEncoder[] thumbEncoders = _renroTorSteeringWheel.InputHolder.GetIncrementalEncoders();
            if (index < 0 || index >= thumbEncoders.Length)
            {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for incremental encoder input");
                return 0;
            }

            IncrementalEncoder incrementalEncoder = thumbEncoders[index];
            var pressed = false;

            // TURNRIGHT reads pulsedMinus and TURNLEFT reads pulsedPlus. Other selectors return 0.
            switch (secondaryIndex)
            {
                case SelectorIndicatorIdentifierInput.TURNRIGHT:
                    pressed = incrementalEncoder.pulsedMinus;
                    break;

                case SelectorIndicatorIdentifierInput.TURNLEFT:
                    pressed = incrementalEncoder.pulsedPlus;
                    break;
            }

            return pressed ? 1 : 0;
        }

        private static float GetKinkySwitchInput(int index, SelectorIndicatorIdentifierInput secondaryIndex)
        {
            KinkySwitch[] kinkySwitches = _renroTorSteeringWheel.InputHolder.GetKinkySwitches();
            if (index < 0 || index >= kinkySwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for kinky switch input");
                return 0;
            }

            KinkySwitch kinkySwitch = kinkySwitches[index];
            var pressed = false;

            // The seven selectors each read one direction, the push-in or one pulse flag of the
            // switch. Other selectors return 0.
            switch (secondaryIndex)
            {
                case SelectorIndicatorIdentifierInput.BUTTON:
                    pressed = kinkySwitch.pushedIn;
                    break;

                case SelectorIndicatorIdentifierInput.UP:
                    pressed = kinkySwitch.up;
                    break;

                case SelectorIndicatorIdentifierInput.DOWN:
                    pressed = kinkySwitch.down;
                    break;

                case SelectorIndicatorIdentifierInput.LEFT:
                    pressed = kinkySwitch.left;
                    break;

                case SelectorIndicatorIdentifierInput.RIGHT:
                    pressed = kinkySwitch.right;
                    break;

                case SelectorIndicatorIdentifierInput.TURNRIGHT:
                    pressed = kinkySwitch.pulsedMinus;
                    break;

                case SelectorIndicatorIdentifierInput.TURNLEFT:
                    pressed = kinkySwitch.pulsedPlus;
                    break;
            }

            return pressed ? 1 : 0;
        }

        private static float GetRotaryInput(int index, SelectorIndicatorIdentifierInput secondaryIndex)
        {
            AbsoluteEncoder[] rotarySwitches = _renroTorSteeringWheel.InputHolder.GetAbsoluteEncoders();
            if (index < 0 || index >= rotarySwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for rotary encoder input");
                return 0;
            }

            AbsoluteEncoder absoluteEncoder = rotarySwitches[index];
            var pressed = false;

            // Each POSITIONn selector returns 1 only when the encoder's position equals n. For
            // example, at position 3 POSITION3 gives 1 and every other POSITION selector gives 0.
            // Positions outside 0..11 match no selector.
            switch (secondaryIndex)
            {
                case SelectorIndicatorIdentifierInput.TURNRIGHT:
                    pressed = absoluteEncoder.pulsedMinus;
                    break;

                case SelectorIndicatorIdentifierInput.TURNLEFT:
                    pressed = absoluteEncoder.pulsedPlus;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION0:
                    pressed = absoluteEncoder.position == 0;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION1:
                    pressed = absoluteEncoder.position == 1;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION2:
                    pressed = absoluteEncoder.position == 2;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION3:
                    pressed = absoluteEncoder.position == 3;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION4:
                    pressed = absoluteEncoder.position == 4;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION5:
                    pressed = absoluteEncoder.position == 5;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION6:
                    pressed = absoluteEncoder.position == 6;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION7:
                    pressed = absoluteEncoder.position == 7;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION8:
                    pressed = absoluteEncoder.position == 8;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION9:
                    pressed = absoluteEncoder.position == 9;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION10:
                    pressed = absoluteEncoder.position == 10;
                    break;

                case SelectorIndicatorIdentifierInput.POSITION11:
                    pressed = absoluteEncoder.position == 11;
                    break;
            }

            return pressed ? 1 : 0;
        }

        /// <summary>
        /// Passing null unregisters the pedal, and pedal reads then return 0. The other two setters
        /// work the same way for their devices.
        /// </summary>
        public static void SetPedal(RenroTorPedal pedal)
        {
            _renroTorPedal = pedal;
        }

        public static void SetSteeringWheel(RenroTorSteeringWheel steeringWheel)
        {
            _renroTorSteeringWheel = steeringWheel;
        }

        public static void SetWheelbase(Assets.Race_Hub_Scripts.RenroTorDevices.RenroTorWheelbase wheelbase)
        {
            _renroTorWheelbase = wheelbase;
        }
    }
}
