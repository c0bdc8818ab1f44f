/*
 * Holds one colour and priority entry per LED, built once from a source list by passing each LED
 * through DeepCopier.Copy. Callers set or read an entry by index, or overwrite entries from
 * another buffer of the same layout. Index checks report an error and return without touching the
 * list instead of throwing. The list is fixed in length after construction because no method adds
 * or removes entries, and isBeingTransmitted is a public flag this class never reads or writes.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using UnityEngine;

namespace Mediators.LedRendering
{
    [Serializable]
    public class LedColorBuffer
    {
        private List<SimDeviceLed> _colors;
        public bool isBeingTransmitted;

        /// <summary>
        /// The buffer gets one entry per source LED, in the same order, so indices match the source
        /// list.
        /// </summary>
        public LedColorBuffer(List<SimDeviceLed> deviceLeds)
        {
            _colors = new List<SimDeviceLed>();

            foreach (SimDeviceLed led in deviceLeds)
            {
                _colors.Add(DeepCopy.DeepCopier.Copy(led));
            }
        }

        /// <summary>
        /// An out-of-range index, such as 5 on a 5-entry buffer, logs an error with a trace and
        /// leaves every entry unchanged.
        /// </summary>
        public void SetColorInfo(int index, Color color, int priorityLevel)
        {
            if (index < 0 || index >= _colors.Count)
            {
                ErrorInformer.AddErrorWithTrace(
                    $"Incorrect index {index}, for led color buffer with count {_colors.Count}");
                return;
            }

            _colors[index].Color = color;
            _colors[index].ColorPriority = priorityLevel;
        }

        public int GetLedColorPriority(int index)
        {
            if (index < 0 || index >= _colors.Count)
            {
                ErrorInformer.AddErrorWithTrace(
                    $"Incorrect index {index}, for led color buffer with count {_colors.Count}");
                // A bad index reads as int.MaxValue, the highest value an int priority can hold.
                return int.MaxValue;
            }

            return _colors[index].ColorPriority;
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller that edits it edits this buffer.
        /// </summary>
        public List<SimDeviceLed> GetBuffer()
        {
            return _colors;
        }

        /**
    * gets buffer size
    **/
        public int GetBufferSize()
        {
            return _colors.Count;
        }

        /// <summary>
        /// Copies the shorter of the two lengths. For example, with 10 entries here and 6 in the
        /// source, entries 0 to 5 are overwritten and 6 to 9 keep their values.
        /// </summary>
        public void CopyColorsFromBuffer(LedColorBuffer buffer)
        {
            List<SimDeviceLed> bufferColors = buffer.GetBuffer();

            for (int i = 0; i < _colors.Count; i++)
            {
                if (i >= bufferColors.Count)
                {
                    break;
                }

                // Copies values into this buffer's own LED objects, so later writes to either
                // buffer leave the other as it was; any extra entries in the source are ignored.
                _colors[i].Color = bufferColors[i].Color;
                _colors[i].ColorPriority = bufferColors[i].ColorPriority;
            }
        }
    }
}
