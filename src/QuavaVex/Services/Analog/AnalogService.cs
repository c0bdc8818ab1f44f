using QuavaVex.Services.DAO;
using QuavaVex.RenroTorDevices.DataObjects;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.Utils;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects;
using MenuHandling.DialogBoxes;

namespace QuavaVex.Services.Analog
{
    public partial class AnalogService : IAnalogService
    {
        public readonly SafeFileHandleDAOExtended DAO;
        protected readonly AnalogSettings deviceAnalogSettings;

        public AnalogService(
            SafeFileHandleDAOExtended DAO,
            AnalogSettings deviceAnalogSettings)
        {
            this.DAO = DAO;
            this.deviceAnalogSettings = deviceAnalogSettings;
        }

        public int GetAnalogMode(int pinNum)
        {
            var analogMode =
                DAO.SendDataWithReturn(
                    AnalogUtilPIC.CreateGetAnalogmodeDataPackage(pinNum),
                    DeviceCollection.General, 5);
            // Byte 2 of the reply holds the mode; -1 means no valid reply.
            if (analogMode != null && analogMode[0] == (byte)HIDCommunicationResult.OK)
            {
                return analogMode[2];
            }
            return -1;
        }

        /// <summary>
        /// This function always returns -1 when the value is requested from device.
        /// </summary>
        /// <param name="pinNum">PedalPin enum value.</param>
        /// <param name="forceCallToDevice">If true, the function will make a call to the device, updating the internal AnalogPin CalibrationMax value.</param>
        /// <param name="expectedValue">Checks if the value updated internally when the pin value is requested from device is equal to expected value.</param>
        /// <returns>Always -1.</returns>
        public int GetCalibrationMax(int pinNum, bool forceCallToDevice = false, int expectedValue = -1)
        {
            var pin = GetAnalogPin(pinNum);
            if (!forceCallToDevice)
            {
                return pin.CalibrationMax;
            }

            // Runs later on the DAO worker loop, which is why the method can only return -1 now.
            void Action()
            {
                // A missing or failed reply leaves the cached pin unchanged, as GetAnalogMode
                // answers -1 for it.
                var calMax = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetCalibrationMaxDataPackage(pinNum), 0);
                if (calMax == null || calMax[0] != (byte)HIDCommunicationResult.OK)
                {
                    return;
                }
                // Big-endian 16-bit value: bytes 0x01, 0x2C give 300.
                int actualValue = calMax[2] << 8 | calMax[3] & 0xFF;
                // If the device value differs from expectedValue, the cached pin is left
                // unchanged.
                if (expectedValue != -1)
                {
                    if (expectedValue != actualValue)
                        return;
                }
                pin.CalibrationMax = actualValue;

            }
            DAO.queue.Enqueue(Action);
            return -1;
        }

        /// <summary>
        /// This function always returns -1 when the value is requested from device.
        /// </summary>
        /// <param name="pinNum">PedalPin enum value.</param>
        /// <param name="forceCallToDevice">If true, the function will make a call to the device, updating the internal AnalogPin CalibrationMin value.</param>
        /// <param name="expectedValue">Checks if the value updated internally when the pin value is requested from device is equal to expected value.</param>
        /// <returns>Always -1.</returns>
        public int GetCalibrationMin(int pinNum, bool forceCallToDevice = false, int expectedValue = -1)
        {
            var pin = GetAnalogPin(pinNum);
            if (!forceCallToDevice)
            {
                return pin.CalibrationMin;
            }

            void Action()
            {
                var calMin = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetCalibrationMinDataPackage(pinNum), 0);
                if (calMin == null || calMin[0] != (byte)HIDCommunicationResult.OK)
                {
                    return;
                }
                int actualValue = calMin[2] << 8 | calMin[3] & 0xFF;
                if (expectedValue != -1)
                {
                    if (expectedValue != actualValue)
                        return;
                }
                pin.CalibrationMin = actualValue;

            }
            DAO.queue.Enqueue(Action);
            return -1;
        }

        /// <summary>
        /// Will query the value from device too, and will update it in the internal Analog Pin values. (Can be called to just update the internal values.)
        /// </summary>
        /// <param name="pinNum">PedalPin enum value.</param>
        /// <param name="value">Value to set as CalibrationMin.</param>
        public void SetCalibrationMin(int pinNum, ushort value)
        {
            GetAnalogPin(pinNum);

            void Action()
            {
                DAO.SendDataNoRead(AnalogUtilPIC.CreateSetCalibrationMinDataPackage(pinNum, value), 0);
                // This enqueues a second action that reads the value back after the set, so the
                // cache reflects the device only after the readback.
                GetCalibrationMin(pinNum, true, value);
            }
            DAO.queue.Enqueue(Action);
        }

        /// <summary>
        /// Will query the value from device too, and will update it in the internal Analog Pin values. (Can be called to just update the internal values.)
        /// </summary>
        /// <param name="pinNum">PedalPin enum value.</param>
        /// <param name="value">Value to set as CalibrationMax.</param>
        public void SetCalibrationMax(int pinNum, ushort value)
        {
            GetAnalogPin(pinNum);

            void Action()
            {
                if (DAO.SendDataNoRead(AnalogUtilPIC.CreateSetCalibrationMaxDataPackage(pinNum, value), 0))
                    GetCalibrationMax(pinNum, true, value);
            }
            DAO.queue.Enqueue(Action);
        }

        /// <summary>
        /// This function always returns -1 when the value is requested from device.
        /// </summary>
        /// <param name="pinNum">PedalPin enum value.</param>
        /// <param name="forceCallToDevice">If true, the function will make a call to the device, updating the internal AnalogPin DeadzoneMax value.</param>
        /// <param name="expectedValue">Checks if the value updated internally when the pin value is requested from device is equal to expected value.</param>
        /// <returns>Always -1.</returns>
        public int GetDeadzoneMax(int pinNum, bool forceCallToDevice = false, int expectedValue = -1)
        {
            var pin = GetAnalogPin(pinNum);
            if (!forceCallToDevice)
            {
                return pin.DeadzoneMax;
            }

            void Action()
            {
                // Waits 20 ms before reading the deadzone back.
                System.Threading.Thread.Sleep(20);
                var deadMax = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetDeadzoneMaxDataPackage(pinNum), 0);
                if (deadMax == null || deadMax[0] != (byte)HIDCommunicationResult.OK)
                {
                    return;
                }
                var val = deadMax[2] << 8 | deadMax[3] & 0xFF;
                if (expectedValue != -1)
                {
                    if (expectedValue != val)
                        return;
                }
                // The device value is a percentage of the calibrated range; the cache stores the
                // scaled result.
                val = ConverterUtil.MultiplyWithIntegerPercentage(pin.CalibratedRange, val);
                pin.DeadzoneMax = val;
            }
            DAO.queue.Enqueue(Action);
            return -1;
        }

        /// <summary>
        /// This function always returns -1 when the value is requested from device.
        /// </summary>
        /// <param name="pinNum">PedalPin enum value.</param>
        /// <param name="forceCallToDevice">If true, the function will make a call to the device, updating the internal AnalogPin DeadzoneMin value.</param>
        /// <param name="expectedValue">Checks if the value updated internally when the PedalPin value is requested from device is equal to expected value.</param>
        /// <returns>Always -1.</returns>
        public int GetDeadzoneMin(int pinNum, bool forceCallToDevice = false, int expectedValue = -1)
        {
            var pin = GetAnalogPin(pinNum);
            if (!forceCallToDevice)
            {
                return pin.DeadzoneMin;
            }

            void Action()
            {
                var deadMin = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetDeadzoneMinDataPackage(pinNum), 0);
                if (deadMin == null || deadMin[0] != (byte)HIDCommunicationResult.OK)
                {
                    return;
                }
                var val = deadMin[2] << 8 | deadMin[3] & 0xFF;
                if (expectedValue != -1)
                {
                    if (expectedValue != val)
                        return;
                }
                val = ConverterUtil.MultiplyWithIntegerPercentage(pin.CalibratedRange, val);
                pin.DeadzoneMin = val;

            }
            DAO.queue.Enqueue(Action);
            return -1;
        }

        /// <summary>
        /// Will query the value from device too, and will update it in the internal Analog Pin values. (Can be called to just update the internal values.)
        /// </summary>
        /// <param name="pinNum">PedalPin enum value.</param>
        /// <param name="value">Value to set as DeadzoneMin.</param>
        public void SetDeadzoneMin(int pinNum, ushort value)
        {
            GetAnalogPin(pinNum);
            // Anything above 45 is rejected with a notification and never sent to the device.
            if (value > RenroTorPedal.DeadzoneMaxValue)
            {
                DialogBoxHandler.AddToNotificationQueueError($"Deadzone min for {(PedalPin)pinNum} too high: {value}");
                return;
            }

            DAO.queue.Enqueue(Action);

            void Action()
            {
                DAO.SendDataNoRead(AnalogUtilPIC.CreateSetDeadzoneMinDataPackage(pinNum, value), 0);
                GetDeadzoneMin(pinNum, true, value);
            }
        }

        /// <summary>
        /// Will query the value from device too, and will update it in the internal Analog Pin values. (Can be called to just update the internal values.)
        /// </summary>
        /// <param name="pinNum">PedalPin enum value.</param>
        /// <param name="value">Value to set as DeadzoneMax.</param>
        public void SetDeadzoneMax(int pinNum, ushort value)
        {
            GetAnalogPin(pinNum);
            if (value > RenroTorPedal.DeadzoneMaxValue)
            {
                DialogBoxHandler.AddToNotificationQueueError($"Deadzone max for {(PedalPin)pinNum} too high: {value}");
                return;
            }

            DAO.queue.Enqueue(Action);
            return;

            void Action()
            {
                DAO.SendDataNoRead(AnalogUtilPIC.CreateSetDeadzoneMaxDataPackage(pinNum, value), 0);
                // No expected value is passed, so whatever the device reports is cached.
                GetDeadzoneMax(pinNum, true);
            }
        }

        public void SetCalibrationsAndDeadzones(int pinNum, ushort calibrationMax, ushort calibrationMin, ushort deadzoneMax, ushort deadzoneMin, bool responseCurveActive)
        {
            GetAnalogPin(pinNum);

            DAO.queue.Enqueue(Action);
            return;

            void Action()
            {
                DAO.SendDataNoRead(AnalogUtilPIC.CreateSetCalibrationsAndDeadzonesDataPackage(pinNum, calibrationMax, calibrationMin, deadzoneMax, deadzoneMin, responseCurveActive), 0);
                GetCalibrationsAndDeadzones(pinNum, true);
            }
        }

        public ReadOnlyAnalogPin GetCalibrationsAndDeadzones(int pinNum, bool forceCallToDevice = false)
        {
            var pin = GetAnalogPin(pinNum);
            if (!forceCallToDevice)
            {
                return pin.GetCalibrationsAndDeadzone();
            }

            DAO.queue.Enqueue(Action);
            return null;
            
            void Action()
            {
                var calibrationAndDeadzone = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetCalibrationsAndDeadzonesDataPackage(pinNum), 0);
                if (calibrationAndDeadzone == null || calibrationAndDeadzone[0] != (byte)HIDCommunicationResult.OK)
                {
                    return;
                }
                var calibrationMax = calibrationAndDeadzone[2] << 8 | calibrationAndDeadzone[3] & 0xFF;
                var calibrationMin = calibrationAndDeadzone[4] << 8 | calibrationAndDeadzone[5] & 0xFF;
                var deadzoneMax = calibrationAndDeadzone[6] << 8 | calibrationAndDeadzone[7] & 0xFF;
                var deadzoneMin = calibrationAndDeadzone[8] << 8 | calibrationAndDeadzone[9] & 0xFF;
                var responseCurveActive = System.Convert.ToBoolean(calibrationAndDeadzone[10]);

                // Deadzones are scaled by the calibration range from the same reply, not by the
                // cached pin range.
                var calibratedRange = calibrationMax - calibrationMin;

                deadzoneMax = ConverterUtil.MultiplyWithIntegerPercentage(calibratedRange, deadzoneMax);
                deadzoneMin = ConverterUtil.MultiplyWithIntegerPercentage(calibratedRange, deadzoneMin);

                
                pin.SetCalibrationsAndDeadzones(calibrationMax, calibrationMin, deadzoneMax,
                    deadzoneMin, responseCurveActive);
            }
        }


        public void SetResponseCurveValue(int pinNum, int valueCurveIndex, int valueOutput)
        {
            // Index into the cached curve; an out-of-range index throws before the value checks
            // run.
            var deviceCurve = GetAnalogPin(pinNum).ResponseCurve[valueCurveIndex];
            if (deviceCurve == valueOutput)
            {
                return;
            }

            // Curve outputs are percentages between 0 and 100.
            if (valueOutput > 100 || valueOutput < 0)
            {
                DialogBoxHandler.AddToNotificationQueueError($"Incorrect response curve value for {(PedalPin)pinNum} output: {valueOutput}");
                return;
            }

            DAO.queue.Enqueue(Action);
            return;

            void Action()
            {
                if (DAO.SendDataNoRead(AnalogUtilPIC.CreateSetResponseCurveValueDataPackage(pinNum, valueCurveIndex, valueOutput), 0))
                    GetResponseCurve(pinNum, true);
            }
        }

        /// <summary>
        /// Sends the response curve (100 values) to the device, and once it is successfully sent,
        /// gets the sent response curve from device and saves it to AnalogPin object.
        /// </summary>
        /// <param name="pinNum"></param>
        /// <param name="responseCurve"></param>
        /// <param name="useReplacementQueue"></param>
        public void SetFullResponseCurveWithAction(int pinNum, ushort[] responseCurve, bool useReplacementQueue=true) {
            if (useReplacementQueue) {
                DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetResponseCurve,Action);
            } else {
                DAO.queue.Enqueue(Action);
            }
            return;

            void Action()
            {
                var allSendsSucceeded = true;
                // Four chunks of 25 cover points 1 to 100; index 0 of the 101-entry array is not
                // sent.
                int chunkSize = 25;
                for (var packageIdx = 0; packageIdx < 4; packageIdx++)
                {
                    // && short-circuits, so after the first failed chunk the remaining chunks are
                    // not sent and the readback is skipped.
                    allSendsSucceeded = allSendsSucceeded && SetResponseCurveChunk(pinNum, responseCurve,
                        packageIdx * chunkSize + 1, chunkSize);
                }

                if (allSendsSucceeded)
                    GetResponseCurve(pinNum, true);
            }
        }

        public ushort[] GetResponseCurve(int pinNum, bool forceCallToDevice = false)
        {
            var pin = GetAnalogPin(pinNum);
            if (!forceCallToDevice)
            {
                return pin.ResponseCurve;
            }

            DAO.queue.Enqueue(Action);
            return null;
            
            void Action()
            {
                // 101 entries so that points 1 to 100 keep their own index; index 0 is never read
                // from the device.
                var currentResponseCurve = new ushort[101];
                int chunkSize = 25;
                for (int packageIdx = 0; packageIdx < 4; packageIdx++)
                {
                    GetResponseCurveChunk(currentResponseCurve, pinNum, packageIdx * chunkSize + 1, chunkSize);
                }

                pin.ResponseCurve = currentResponseCurve;
            }
        }

        public void SetResponseCurveActiveState(int pinNum, bool active)
        {
            GetAnalogPin(pinNum);
            DAO.queue.Enqueue(Action);
            return;

            void Action()
            {
                if (DAO.SendDataNoRead(AnalogUtilPIC.CreateSetResponseCurveActiveStateDataPackage(pinNum, active), 0))
                    GetResponseCurveActiveState(pinNum, active, true);
            }
        }

        public bool GetResponseCurveActiveState(int pinNum, bool expected = false, bool forceCallToDevice = false)
        {
            var pin = GetAnalogPin(pinNum);
            if (!forceCallToDevice)
            {
                return pin.ResponseCurveActive;
            }

            DAO.queue.Enqueue(Action);
            return pin.ResponseCurveActive;

            void Action()
            {
                var responseCurveActiveState = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetResponseCurveActiveStateDataPackage(pinNum), 0);
                if (responseCurveActiveState == null)
                {
                    return;
                }
                var responseCurveActive = System.Convert.ToBoolean(responseCurveActiveState[2]);

                // Cached only when byte 0 equals 2 and the value equals the expected state.
                if (responseCurveActiveState[0] == (byte)HIDCommunicationResult.OK && responseCurveActive == expected)
                {
                    pin.ResponseCurveActive = responseCurveActive;
                }
            }
        }


        public void SetAnalogMode(int pinNum, int mode)
        {
            GetAnalogPin(pinNum);

            DAO.queue.Enqueue(Action);
            return;

            void Action()
            {
                DAO.SendDataNoRead(AnalogUtilPIC.CreateSetAnalogDataPackage(pinNum, mode), 0);
            }
        }


        public void SetAnalogSensitivity(byte sensitivity)
        {
            void Action()
            {
                DAO.SendDataNoRead(AnalogUtilPIC.CreateSetAnalogSensitivityDataPackage(sensitivity), 0);
            }

            DAO.queue.Enqueue(Action);
        }

        public byte[] GetDeviceInput(int mode)
        {
            return DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetAnalogInputsDataPackage(),0);
        }

        /// <summary>
        /// Sent directly rather than queued, so it runs ahead of any pending queue work.
        /// </summary>
        public bool SetBootLoaderMode() {
            bool sendSuccess = false;
            byte[] outBuffer = new byte[64];
            outBuffer[0] = (byte)DeviceCollection.General;
            outBuffer[1] = (byte)SubFunctions.Enter_Bootloader;
            if (DAO.SendDataNoRead(outBuffer, 5)) {
                sendSuccess = true;
            }
            return sendSuccess;
        }

        private AnalogPin GetAnalogPin(int pinNum)
        {
            return deviceAnalogSettings.AnalogPins[pinNum];
        }
    }
}
