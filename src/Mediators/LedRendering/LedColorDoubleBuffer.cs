using System.Collections.Generic;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using UnityEngine;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Two LedColorBuffer instances alternate roles: one is written by the renderer while the other
    /// is handed to the device for transmission. _bufferSelect picks the write side; its negation
    /// is the transmit side.
    /// </summary>
    public class LedColorDoubleBuffer
    {
        private List<LedColorBuffer> _buffers;
        private LedColorBuffer _bufferBeingWrittenTo;
        private bool _bufferSelect;

        /// <summary>
        /// Both buffers are built from the same LED list, so indices line up between them.
        /// </summary>
        public LedColorDoubleBuffer(List<SimDeviceLed> deviceLeds)
        {
            _buffers = new List<LedColorBuffer>
            {
                new LedColorBuffer(deviceLeds),
                new LedColorBuffer(deviceLeds)
            };
            // _bufferSelect starts false, so buffer 0 is written first and buffer 1 is the first
            // transmit candidate.
            _bufferBeingWrittenTo = GetBuffer(_bufferSelect);
        }

        /// <summary>
        /// If the current buffer being written to is not being transmitted, swap the buffers.
        /// </summary>
        public void SwapBuffer()
        {
            // The other buffer is checked, not the current one. If it is still being sent, writing
            // continues into the same buffer and this frame's swap is skipped.
            LedColorBuffer bufferOnTransmission = GetBuffer(!_bufferSelect);
            if (bufferOnTransmission.isBeingTransmitted == false)
            {
                _bufferSelect = !_bufferSelect;
            }
            // After a successful toggle, bufferOnTransmission is now the selected buffer, so both
            // branches resolve to GetBuffer(_bufferSelect).
            _bufferBeingWrittenTo = bufferOnTransmission.isBeingTransmitted ? GetBuffer(_bufferSelect) : bufferOnTransmission;
        }

        /// <summary>
        /// Get the buffer with the given selector.
        /// </summary>
        /// <param name="bufferSelector"></param>
        /// <returns></returns>
        private LedColorBuffer GetBuffer(bool bufferSelector)
        {
            if (bufferSelector == false)
            {
                return _buffers[0];
            }
            return _buffers[1];
        }

        /// <summary>
        /// Sets the color and priority information for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="color"></param>
        /// <param name="priorityLevel"></param>
        public void SetColorInfo(int index, Color color, int priorityLevel)
        {
            _bufferBeingWrittenTo.SetColorInfo(index, color, priorityLevel);
        }

        /// <summary>
        /// Gets the priority of the LED color at the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int GetLedColorPriority(int index)
        {
            return _bufferBeingWrittenTo.GetLedColorPriority(index);
        }

        /// <summary>
        /// Returns the buffer that is currently being written to.
        /// Useful for updating graphics, piggy backing representances of physical device's LED's.
        /// </summary>
        /// <returns></returns>
        public LedColorBuffer GetBuffer()
        {
            return _bufferBeingWrittenTo;
        }

        /// <summary>
        /// Sets the buffer that is currently being written to.
        /// </summary>
        /// <param name="buffer"></param>
        public void SetBuffer(LedColorBuffer buffer)
        {
            // The replacement goes into whichever slot is currently selected for writing, so the
            // transmit slot is untouched.
            if (_bufferSelect == true)
            {
                _buffers[1] = buffer;
            }
            else
            {
                _buffers[0] = buffer;
            }

            _bufferBeingWrittenTo = buffer;
        }

        /// <summary>
        /// Get the buffer that will be transmitted to the device.
        /// Sets the Transmitted flag to true.
        /// </summary>
        /// <returns></returns>
        public LedColorBuffer GetBufferForTransmission()
        {
            // isBeingTransmitted is only set here. It must be cleared elsewhere once sending ends,
            // or SwapBuffer will never swap again.
            LedColorBuffer bufferOnTransmission = GetBuffer(!_bufferSelect);
            bufferOnTransmission.isBeingTransmitted = true;
            return bufferOnTransmission;
        }
    }
}
