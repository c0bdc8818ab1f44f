/*
 * Holds one LED priority source, which reads either a game-data value or a device input, decides
 * whether it is active, and shapes an output through a tween object. Callers run
 * GetDataAndCheckIfActive to refresh the cached readings and IsActive, then GetTweenValue to get
 * the shaped value. Unity's serialization callbacks keep the tween instance matching tweenType and
 * limit dataType to Bool or Float. ConditionalField attributes show inspector fields only when the
 * selected priority type, data type or wheel input makes them relevant.
 */
using System;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using ServicesAndManagers;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Mediators.LedRendering
{
    [Serializable]
    public class PrioritizedTweenDataHandler: ISerializationCallbackReceiver
    {
        /// <summary>
        /// ValidateDataType replaces any type not listed here, such as String, with Bool.
        /// </summary>
        private static readonly GameDataType[] AllowedDataTypes =
        {
            GameDataType.Bool,
            GameDataType.Float,
        };

        [SearchableEnum]
        public DataPriorityType dataPriorityType;

        [Space]
        [ConditionalField("dataPriorityType", false, DataPriorityType.GameData)]
        [SearchableEnum]
        public GameDataIdentifier identifierGameData;
        [ConditionalField("dataPriorityType", false, DataPriorityType.DeviceInput)]
        [SearchableEnum]
        public DeviceInputType identifierDeviceInput;
        [ConditionalField(true, nameof(IdentifierDeviceInputIsWheelSpecific))]
        [SerializeField]
        SelectorIndicatorIdentifierInput wheelButtonIdentifier = SelectorIndicatorIdentifierInput.BUTTON;
        [ConditionalField(true, nameof(IdentifierDeviceInputIsWheelSpecific))]
        public int buttonIndex;
        
        public int priorityLevel;
        /// <summary>
        /// The setter validates, so assigning String stores Bool.
        /// </summary>
        public GameDataType DataType { get => dataType; set { dataType = value; ValidateDataType(); } }

        [Space]
        [SerializeField] private GameDataType dataType = GameDataType.Bool;
        [ConditionalField("dataType", false, GameDataType.Bool)]
        public bool invertBoolValue;
        [ConditionalField("dataType", false, GameDataType.Float)]
        public float activeValue;
        
        
        public TweenType tweenType = TweenType.LINEAR;
        [SerializeReference]
        public TweenBase tween;
        
        /// <summary>
        /// Latest reading from GetDataAndCheckIfActive; GetTweenValue falls back to it and, for
        /// device input, feeds it to the tween.
        /// </summary>
        private float lastFloatVal;
        private bool lastBoolVal;
        public bool IsActive { get; private set; }

        /// <summary>
        /// With no tween the cached reading is returned unchanged. For device input the tween is
        /// driven by that reading, which is 0 or 1 for Bool, and tweenTime is ignored. For game
        /// data the tween is driven by tweenTime.
        /// </summary>
        public float GetTweenValue(float tweenTime)
        {
            if (tween == null)
                return lastFloatVal;
            
            if (dataPriorityType == DataPriorityType.DeviceInput)
                return tween.TweenValue(lastFloatVal);
            return tween.TweenValue(tweenTime);
        }

        #region Data Collection

        public void GetDataAndCheckIfActive()
        {
            switch (dataPriorityType)
            {
                case DataPriorityType.GameData:
                    GetGameDataAndCheckIfActive();
                    break;
                case DataPriorityType.DeviceInput:
                    GetDeviceDataAndCheckIfActive();
                    break;
                default:
                    // Any other priority type throws, so a new DataPriorityType member needs a
                    // case here.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private void GetGameDataAndCheckIfActive()
        {
            switch (dataType)
            {
                case GameDataType.Float:
                    GetFloatGameDataAndCheckIfActive();                    
                    break;
                case GameDataType.Bool:
                    GetBoolGameDataAndCheckIfActive();
                    break;
                // String and unknown types leave IsActive and the cached values as the previous
                // call set them.
                case GameDataType.String:
                default: break;
            }
        }

        private void GetBoolGameDataAndCheckIfActive()
        {
            lastBoolVal = GameDataMediator.GetGameDataBool(identifierGameData);
            IsActive = invertBoolValue ? !lastBoolVal : lastBoolVal;
        }

        private void GetFloatGameDataAndCheckIfActive()
        {
            lastFloatVal = GameDataMediator.GetGameDataFloat(identifierGameData);
            // The threshold is inclusive: with activeValue 0.8, a reading of 0.8 is active.
            IsActive = lastFloatVal >= activeValue;
        }

        private void GetDeviceDataAndCheckIfActive()
        {
            lastFloatVal = DeviceInputService.GetDeviceInput(identifierDeviceInput, buttonIndex, wheelButtonIdentifier);

            switch (dataType)
            {
                case GameDataType.Float:
                    // Strict comparison, unlike game data: a reading equal to activeValue is
                    // inactive.
                    IsActive = lastFloatVal > activeValue;
                    break;
                case GameDataType.Bool:
                    // A reading of exactly 0.5 counts as pressed; with invertBoolValue set it
                    // becomes inactive.
                    lastBoolVal = lastFloatVal >= 0.5f;
                    IsActive = invertBoolValue ? !lastBoolVal : lastBoolVal;
                    // Replaces the raw reading with 1 or 0 after inversion, so the tween sees the
                    // on/off result rather than the raw input.
                    lastFloatVal = IsActive ? 1 : 0;
                    break;
                default:
                    IsActive = false;
                    break;
            }
        }
        
        #endregion

        #region ISerializationCallbackReceiver Implementation

        public void OnBeforeSerialize()
        {
            SetTweenBasedOnTweenType();
        }

        public void OnAfterDeserialize()
        {
            ValidateDataType();
            SetTweenBasedOnTweenType();
        }

        /// <summary>
        /// An existing tween whose exact type matches is kept with its serialized settings. A null
        /// mapped type clears the tween. Any other mismatch replaces it with a fresh default
        /// instance, discarding the old settings.
        /// </summary>
        void SetTweenBasedOnTweenType()
        {
            var tweenType = TweenBase.GetTweenObjectType(this.tweenType);
            if (tween != null && tween.GetType() == tweenType)
                return;
            if (tweenType == null)
            {
                tween = null;
                return;
            }
            
            tween = (TweenBase)Activator.CreateInstance(tweenType);
        }

        #endregion

        private void ValidateDataType()
        {
            if (AllowedDataTypes.Contains(dataType))
                return;
            
            Debug.Log($"Game Data Type {dataType} is not supported by Led Game Data Priorities - setting value to bool");
            dataType = GameDataType.Bool;
        }
        
        /// <summary>
        /// Matches on the enum member's name, so renaming DeviceInputType members changes which
        /// inputs show the wheel button fields.
        /// </summary>
        private bool IdentifierDeviceInputIsWheelSpecific()
        {
            return dataPriorityType == DataPriorityType.DeviceInput &&
                   identifierDeviceInput.ToString().Contains("SteeringWheel");
        }
    }
}
