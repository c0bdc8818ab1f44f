/*
 * Keeps the latest value of one telemetry channel in the field that matches its type. Each
 * HandleNew method sets DataChangedThisFrame by comparing the incoming value with the stored one,
 * then stores the new value.
 */
using System;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.RawDataFormats;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    /// <summary>
    /// The latest value of one telemetry channel in its native type. Each new value marks whether
    /// it changed the channel.
    /// </summary>
    [Serializable]
    public class GameDataHandler
    {
        public GameDataType DataType;
        public float GameDataFloat;
        public bool GameDataBool;
        public string GameDataString = "";
        public CustomTimes GameDataTime;
        public CustomDouble GameDataDouble;
        public CustomInt GameDataCustomInt;
        public int GameDataInt;
        public bool normalizeFloat;
        public float normalizeMin;
        public float normalizeMax = 1;
        /// <summary>
        /// Every HandleNew call overwrites this flag, so it reflects only the most recent call.
        /// </summary>
        public bool DataChangedThisFrame;

        public void HandleNewFloat(float value)
        {
            // Exact comparison: any float difference counts as a change, and NaN always does,
            // since NaN != NaN.
            DataChangedThisFrame = GameDataFloat != value;
            GameDataFloat = value;
        }

        public void HandleNewBool(bool value)
        {
            DataChangedThisFrame = GameDataBool != value;
            GameDataBool = value;
        }

        public void HandleNewInt(int value)
        {
            DataChangedThisFrame = GameDataInt != value;
            GameDataInt = value;
        }

        public virtual void HandleNewTime(CustomTimes newTime)
        {
            // Compares only seconds: a time with equal seconds but other fields changed counts as
            // unchanged, though it still replaces the stored time.
            DataChangedThisFrame = GameDataTime.seconds != newTime.seconds;
            GameDataTime = newTime;
        }
    }
}
