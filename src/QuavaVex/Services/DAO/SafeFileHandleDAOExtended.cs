/*
 * Runs all traffic to one HID device through a single worker loop and provides blocking send and
 * read helpers with timeouts. Callers such as AnalogService push closures onto the primary queue
 * or the keyed replacement queue. ExecuteActions runs them one at a time, preferring the primary
 * queue, then the replacement queue, then a pending LED action. Inside those closures,
 * SendDataWithReturn and ReadDataWithLoop run the Win32 write and read on a pool task and wait up
 * to a timeout. The outcome goes in byte 0 of the returned buffer and the report id in byte 1. The
 * isSendingFromQueue flag and the stored sendAndReceiveTask let IsQueueEmptyAndTasksDone tell when
 * the device is idle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.Services.USBHandler;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.Services.DAO
{
    public class SafeFileHandleDAOExtended : SafeFileHandleDAO {
        private uint _HIDReportId;
        /// <summary>
        /// Length handed to each WriteFile and ReadFileManagedBuffer call; read buffers are
        /// allocated as bufferSize + 1 so byte 0 can carry the HIDCommunicationResult.
        /// </summary>
        private uint bufferSize;
        /// <summary>
        /// Set by SendAllLeds; while true and both queues are empty, the loop runs _ledAction.
        /// </summary>
        private bool _ledActionSet;
        private bool _clearLedActionSet;
        /// <summary>
        /// When true, Send_with_timeOut logs each wait that expires, with the report id, path,
        /// timeout and resulting code.
        /// </summary>
        private readonly bool _logTimeout;
        private Action _ledAction;
        private Action tempAction;
        /// <summary>
        /// Together with timeToHaltFor this defines the halt window checked in ExecuteActions; with
        /// the default values the elapsed time already exceeds zero, so no halt happens until
        /// HaltQueueExecutionForTime is called.
        /// </summary>
        private DateTime dateTimeAtHaltRequest;
        private float timeToHaltFor;
        /// <summary>
        /// While true, ExecuteActions keeps invoking _specifiedAction back to back and starts
        /// nothing from the queues.
        /// </summary>
        private bool _executeSpecifiedAction;
        private Action _specifiedAction;
        private SimDeviceType _type = SimDeviceType.None;
        /// <summary>
        /// Every access locks the list itself so adding a thread and joining them on dispose do not
        /// interleave.
        /// </summary>
        private readonly List<Thread> _gamepadCollectionThreadsList = new List<Thread>();
        /// <summary>
        /// Secondary queue keyed by UniqueReplacementQueueCommand; ExecuteActions drains it only
        /// when the primary queue is empty.
        /// </summary>
        public readonly ConcurrentUniqueReplacementQueue<UniqueReplacementQueueCommand, Action> _uniqueReplacementQueue = new ConcurrentUniqueReplacementQueue<UniqueReplacementQueueCommand, Action>();

        public uint HIDReportId => _HIDReportId;
        
        /// <summary>
        /// Buffer size for data sent for device (+1 = first byte designated for communication result)
        /// </summary>
        public uint BufferSize {
            get {
                return bufferSize;
            }
            private set {
                bufferSize = value;
            }
        }

        /// <summary>
        /// Sleep time in ms after each action in Queue is executed. Each device should use lowest possible value. Set in init
        /// </summary>
        public int QueueSleepTime { get; }
        
        /// <summary>
        /// Updated on each pass of ExecuteActions to the source chosen for that pass, or NoActions
        /// when nothing was pending.
        /// </summary>
        public QueueExecutionState QueueExecutionState { get; private set; }

        /// <summary>
        /// Defaults are 64-byte reports, 1 ms queue sleep, the LED action cleared after each run,
        /// and timeouts not logged; bufferSize goes both to the base and to BufferSize.
        /// </summary>
        public SafeFileHandleDAOExtended(
            string USBPath, 
            SafeFileHandle writeHandle, 
            SafeFileHandle readHandle, 
            uint HIDReportId,
            RenroTorDevice device,
            uint bufferSize = 64, 
            int queueSleepTime = 1,
            bool clearLedActionSet = true,
            bool logTimeout = false) : 
            base(USBPath, writeHandle, readHandle, device, bufferSize) {
            _HIDReportId = HIDReportId;
            this.BufferSize = bufferSize;
            QueueSleepTime = queueSleepTime;
            _clearLedActionSet = clearLedActionSet;
            _logTimeout = logTimeout;
        }

        /// <summary>
        /// Places the action on the queue
        /// </summary>
        /// <param name="action"></param>
        public void AddToQueue(Action action) {
            // Actions are dropped silently while the device is disconnected.
            if (!_device.connected) {
                return;
            }
            // Hard cap: once more than 500 actions are pending, the new one is discarded and an
            // error with the stack trace is logged.
            if (queue.Count > 500) {
                ErrorInformer.AddMessageWithTrace(
                    $"DAO queue is over 500 long - action was not added to avoid queue overload - count {queue.Count}\n " +
                    $"Device: {_device.GetDeviceUSBPath()}", Environment.StackTrace);
                return;
            }
            this.queue.Enqueue(action);
            // Soft limit: the action is kept, but each enqueue past 100 pending logs a warning.
            // AnalogService enqueues on queue directly, which bypasses both checks.
            if (queue.Count > 100) {
                ErrorInformer.AddMessageWithTrace($"DAO queue is over 100 long - something might be spamming too much - count {queue.Count}", Environment.StackTrace);
            }
        }

        public void AddToUniqueReplacementQueue(UniqueReplacementQueueCommand command, Action action) {
            // Like AddToQueue it ignores actions while disconnected, but it applies no length
            // limits.
            if (!_device.connected) {
                return;
            }
            _uniqueReplacementQueue.Enqueue(command,action);
        }

        /// <summary>
        /// Sets the led action that is executed when both queues are empty
        /// </summary>
        /// <param name="action"></param>
        public void SendAllLeds(Action action) {
            // Replaces any earlier LED action; it only runs on a pass where both queues are empty,
            // so queued commands go first.
            _ledAction = action;
            _ledActionSet = true;
        }
        
        /// <summary>
        /// This action will be executed until UnsetExecuteSpecifiedAction is called
        /// </summary>
        public void SetExecuteSpecifiedAction(Action action) {
            // ExecuteActions then invokes the action repeatedly without sleeping until the flag is
            // cleared.
            _specifiedAction = action;
            _executeSpecifiedAction = true;
        }

        public void UnsetExecuteSpecifiedAction() {
            // The loop finishes the invocation in progress before it notices the cleared flag.
            _executeSpecifiedAction = false;
        }

        public void WaitForQueueToEmptyAndTasksToFinish() {
            // Polls every 1 ms. Because IsQueueEmptyAndTasksDone answers false before any send or
            // read task exists, on a fresh instance this wait only ends through disconnect or
            // DebugManager.IsPlaying turning false.
            while (!IsQueueEmptyAndTasksDone() && _device.connected && DebugManager.IsPlaying) {
                Thread.Sleep(1);
            }
        }
        
        /// <summary>
        /// Stops queue execution for the given time, but continously reads data.
        /// </summary>
        /// <param name="timeInSeconds"></param>
        public void HaltQueueExecutionForTime(float timeInSeconds) {
            // Each call restarts the window from now; for example 2.5f keeps queued actions
            // waiting for 2.5 s from this call, and zero or a negative time ends a halt at the
            // next check.
            dateTimeAtHaltRequest = DateTime.Now;
            timeToHaltFor = timeInSeconds;
        }

        /// <summary>
        ///     Starts thread that continuously collects gamepad inputs
        /// </summary>
        public void CreateGamepadCollectionThread(Action gamepadAction) {
            if (!_device.connected || disposePending) {
                return;
            }
            // The thread invokes gamepadAction once and ends when it returns, so continuous
            // collection has to loop inside the action.
            var collectionThread = new Thread(
                delegate (object o) { gamepadAction.Invoke(); });
            lock (_gamepadCollectionThreadsList) {
                _gamepadCollectionThreadsList.Add(collectionThread);
            }

            collectionThread.Start();
        }

        protected override void Dispose(bool disposing) {
            // A repeated Dispose returns here without touching the threads again.
            if (disposed) {
                return;
            }

            // Set first so ExecuteActions and CreateGamepadCollectionThread stop taking work
            // before the threads are joined.
            disposePending = true;
            lock (_gamepadCollectionThreadsList) {
                foreach (var collectionThread in _gamepadCollectionThreadsList) {
                    // Each thread gets 15 ms to finish before Abort is called on it, so with N
                    // threads disposal can wait about N × 15 ms.
                    bool joined = collectionThread.Join(15);
                    if (!joined) {
                        collectionThread.Abort();
                        ErrorInformer.AddErrorMessage(
                            "SafeFileHandleDAO disposal - wait for gamepad thread join took too long - ABORTING");
                    }
                }
            }
            base.Dispose(disposing);
        }

        private QueueExecutionState CheckExecutionState() {
            // Priority order is primary queue, then replacement queue, then a pending LED action;
            // a steady stream of primary actions keeps the other two waiting.
            if (queue.Count != 0) {
                return QueueExecutionState.PrimaryQueue;
            }
            if (_uniqueReplacementQueue.Count != 0) {
                return QueueExecutionState.ReplacementQueue;
            }
            if (_ledActionSet) {
                return QueueExecutionState.SendLedOverride;
            }
            return QueueExecutionState.NoActions;
        }

        /// <summary>
        /// Main execution method for queue.
        /// Will check the queues and execute an action if there is one.
        /// </summary>
        protected override void ExecuteActions() {
            while (true) {
                // The loop ends for good on disposal, on disconnect, or once
                // DebugManager.IsPlaying is false.
                if (disposePending || _device?.connected == false) {
                    return;
                }
                if (!DebugManager.IsPlaying) {
                    return;
                }

                // This is used at least by firmware update:
                // When firmware update is started both read and write handles are overridden with
                // a USB handle that is associated with another File Stream (Is handled by device own code)
                // (This is done, because the normal File Streams are not able to handle the size of the packages that are sent during firmware update)
                while ((DateTime.Now - dateTimeAtHaltRequest).TotalSeconds < timeToHaltFor) {
                    // During a halt only ReadData runs, every 10 ms; no queued, LED or specified
                    // action is started.
                    ReadData();
                    Thread.Sleep(10);
                } 
                // Blocks while a direct send or a firmware update uses the handles, rechecking
                // every 1 ms.
                while ((isSendingDirect || SoftwareUpdateService.IsUpdatingFirmware) && DebugManager.IsPlaying) {
                    Thread.Sleep(1);
                }
                // After the specified action is cleared, the same pass goes straight on to the
                // queues without rechecking halt or disposal.
                while (_executeSpecifiedAction) {
                    _specifiedAction.Invoke();
                }
                
                QueueExecutionState = CheckExecutionState();
                switch (QueueExecutionState) {
                    case QueueExecutionState.PrimaryQueue:
                        ExecutePrimaryQueueAction();
                        continue;
                    case QueueExecutionState.ReplacementQueue:
                        ExecuteFromReplacementQueue();
                        continue;
                    case QueueExecutionState.SendLedOverride:
                        _ledAction.Invoke();
                        // With _clearLedActionSet true (the default) the flag drops, so the LED
                        // action runs once per SendAllLeds call; with false it reruns on every
                        // idle pass.
                        _ledActionSet = !_clearLedActionSet;
                        continue;
                    case QueueExecutionState.NoActions:
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
                // Only reached when nothing ran this pass; after an action the loop continues
                // without sleeping, so a backlog drains as fast as the device answers.
                Thread.Sleep(1);
            }
        }

        private void ExecuteFromReplacementQueue() {
            isSendingFromQueue = true;
            if (disposePending || _device?.connected == false) {
                return;
            }
            // Dequeue may yield null, in which case nothing is invoked but the loop still
            // continues without sleeping.
            _uniqueReplacementQueue.Dequeue()?.Invoke();
            
            isSendingFromQueue = false;
        }

        private void ExecutePrimaryQueueAction() {
            if (disposePending || _device?.connected == false) {
                return;
            }

            // Set before dequeuing, since once the action is removed the queue count is already 0;
            // the flag keeps IsQueueEmptyAndTasksDone answering false until the action returns.
            isSendingFromQueue = true;
            
            var action = queue.Dequeue();
            action?.Invoke();

            isSendingFromQueue = false;
        }

        public override bool IsQueueEmptyAndTasksDone() {
            // The device counts as busy while an action runs or either queue holds work.
            if (isSendingFromQueue || queue.Count != 0 || _uniqueReplacementQueue.Count != 0) {
                return false;
            }
            var sendAndReceiveTaskStatus = sendAndReceiveTask?.Status;
            var sendTaskStatus = sendTask?.Status;
            
            // If neither task was set, tasks are not considered done
            if (sendTask == null && sendAndReceiveTask == null) {
                return false;
            }
            
            // Every task that was set has to have run to completion
            if (sendTask != null && sendTaskStatus != TaskStatus.RanToCompletion) {
                return false;
            }
            if (sendAndReceiveTask != null && sendAndReceiveTaskStatus != TaskStatus.RanToCompletion) {
                return false;
            }
            // Example: after one SendDataWithReturn has finished, sendAndReceiveTask is
            // RanToCompletion and sendTask is null, so with empty queues this returns true.
            return true;
        }

        public byte[] ReadDataWithLoopAndRetries<T>(T expectedIncomingReportId, SafeFileHandle readHandleOverride = null, int retries = 0) where T : Enum {
            // Starts zeroed so that a device already disconnected on the first attempt yields
            // DEVICE_NOT_CONNECTED in byte 0.
            var inBuffer = new byte[bufferSize + 1];
            // Zero retries means one attempt; for example retries 3 gives up to three reads of up
            // to 100 ms each.
            retries = retries == 0 ? 1 : retries;
            var isOverridden = readHandleOverride != null;
            for (int i = 0; i < retries; i++) {
                if (!_device.connected) {
                    inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.DEVICE_NOT_CONNECTED);
                    break;
                }

                inBuffer = ReadDataWithLoop((uint)EnumUtil.EnumToInt(expectedIncomingReportId), readHandleOverride);
                if (inBuffer[0] != (byte) EnumUtil.EnumToInt(HIDCommunicationResult.OK)) {
                    // ErrorTasks runs only for failures on the normal read handle; with an
                    // override handle a failure just moves on to the next attempt.
                    if (!isOverridden) {
                        ErrorTasks();
                    }
                    continue;
                }
                return inBuffer;
            }
            // When every attempt fails, the last attempt's buffer is returned with its failure
            // code in byte 0.
            return inBuffer;
        }

        public byte[] ReadDataWithLoop(uint expectedIncomingReportId, SafeFileHandle readHandleOverride = null, int timeout = 100) {
            var inBuffer = new byte[bufferSize + 1];
            var readHandleActual = readHandleOverride ?? readHandle;
            
            if (readHandleOverride == null)
            {
                // The normal-handle read is stored in sendAndReceiveTask, which
                // IsQueueEmptyAndTasksDone inspects; the override read below uses a local task and
                // leaves that state alone.
                sendAndReceiveTask = Task.Run(() => ReadTask(expectedIncomingReportId, inBuffer, readHandleActual, out _, timeout));
                var timeSpan = TimeSpan.FromMilliseconds(timeout);
                // The caller waits as long as the read loop may run; if the wait expires,
                // SetCommunicationResult turns the pending state into a timeout code, so WAIT_READ
                // becomes TIMEOUT_READ.
                if (!sendAndReceiveTask.Wait(timeSpan)) {
                    inBuffer = SetCommunicationResult(inBuffer, expectedIncomingReportId);
                }
            }
            else
            { 
                var sendAndReceiveTaskSecondary = Task.Run(() => ReadTask(expectedIncomingReportId, inBuffer, readHandleActual, out _, timeout));
                var timeSpan = TimeSpan.FromMilliseconds(timeout);
                if (!sendAndReceiveTaskSecondary.Wait(timeSpan)) {
                    inBuffer = SetCommunicationResult(inBuffer, expectedIncomingReportId);
                }
            }

            return inBuffer;
        }

        private void ReadTask(uint expectedIncomingReportId, byte[] inBuffer, SafeFileHandle readHandleActual, out uint bytesRead, int timeout) {
            bytesRead = 0;
            try {
                // Each read times itself, so a timed-out read still running cannot reset the
                // timeout of the next one.
                var stopwatch = Stopwatch.StartNew();
                // Starting at WAIT_READ lets a read that never completes map to TIMEOUT_READ.
                inBuffer[0] = (byte)EnumUtil.EnumToInt(HIDCommunicationResult.WAIT_READ);
                // Reports whose byte 1 holds another id are read and discarded until the expected
                // id arrives, the device disconnects or the timeout passes.
                while (_device.connected && inBuffer[1] != expectedIncomingReportId && stopwatch.ElapsedMilliseconds < timeout) {
                    var readFileSuccess = Win32Native.ReadFileManagedBuffer(readHandleActual, inBuffer, bufferSize, ref bytesRead, IntPtr.Zero);
                    if (readFileSuccess) {
                        // Each successful read stamps OK; the loop condition then decides by byte
                        // 1 whether this was the wanted report.
                        inBuffer[0] = (byte)EnumUtil.EnumToInt(HIDCommunicationResult.OK);
                    } else {
                        var lastWin32ErrorRead = (uint)Marshal.GetLastWin32Error();
                        var message = ParseAndReactToWin32Error(lastWin32ErrorRead);
                        ErrorInformer.AddErrorMessage("SafeFileHandleDAO.ReadData \n" +
                                                      "Read error from " + usbPath +
                                                      " with error Code: " +
                                                      lastWin32ErrorRead + " " + message);
                        // A failed ReadFile ends the loop after logging, so the task finishes
                        // without the expected report.
                        break;
                    }
                }
            }
            catch {
                // Any exception is reported only through byte 0 as EXCEPTION.
                inBuffer[0] = (byte)EnumUtil.EnumToInt(HIDCommunicationResult.EXCEPTION);
            }
        }

        /// <summary>
        /// Sends device outBytes + 1 - first byte is set to commuication result code
        /// Tries to send message each retry until incoming report == expected report
        /// </summary>
        public byte[] SendDataWithReturn<T>(byte[] outBytes, T expectedIncomingReportId, uint retries = 0, int timeout = 100) where T : Enum {
            if (!_device.connected) {
                // Returns null rather than a buffer when disconnected at entry; the AnalogService
                // methods that inspect the reply check for null first.
                return null;
            }
            var inBuffer = new byte[bufferSize];
            // Zero retries means one attempt; GetAnalogMode passes 5, giving up to five
            // write-and-read rounds of up to 100 ms each.
            retries = retries == 0 ? 1 : retries;
            for (int i = 0; i < retries; i++) {
                if (!_device.connected) {
                    inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.DEVICE_NOT_CONNECTED);
                    break;
                }
                inBuffer = Send_with_timeOut(outBytes, (uint)EnumUtil.EnumToInt(expectedIncomingReportId), timeout);
                if (inBuffer[0] != (byte) EnumUtil.EnumToInt(HIDCommunicationResult.OK)) {
                    // Each failed round calls ErrorTasks before the packet is written again.
                    ErrorTasks();
                    continue;
                }
                return inBuffer;
            }
            return inBuffer;
        }

        /// <summary>Sends and waits for the reply that carries the packet's own report id (byte 0).</summary>
        public byte[] SendDataWithReturn(byte[] outBytes, uint retries = 0, int timeout = 100) {
            return SendDataWithReturn(outBytes, (RenroTorDeviceCollection)outBytes[0], retries, timeout);
        }

        protected virtual byte[] Send_with_timeOut(
            byte[] outBuffer, 
            uint expectedIncomingReportId, 
            int timeout) {
            if (!_device.connected) {
                return null;
            }
            var inBuffer = new byte[bufferSize + 1];

            // Stored in sendAndReceiveTask so IsQueueEmptyAndTasksDone can see the exchange in
            // progress.
            sendAndReceiveTask = Task.Run(() => {
                uint bytesOut = 0;
                uint bytesRead = 0;
                // The stopwatch starts before the write, so the write and all reads share one
                // timeout budget.
                var stopwatch = Stopwatch.StartNew();
                try {
                    // Byte 0 tracks the stage: WAIT_WRITE, then WAIT_READ after the write, then OK
                    // after a read, so a timeout can tell which stage stalled.
                    inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.WAIT_WRITE);
                    // The packet is written once; only the read repeats while reports with other
                    // ids arrive.
                    var isSuccessWrite = Win32Native.WriteFile(writeHandle, outBuffer, bufferSize, ref bytesOut, IntPtr.Zero);
                    if (isSuccessWrite) {
                        inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.WAIT_READ);
                        while (inBuffer[1] != expectedIncomingReportId && _device.connected && stopwatch.ElapsedMilliseconds < timeout) {
                            var isSuccessRead = Win32Native.ReadFileManagedBuffer(readHandle, inBuffer, bufferSize, ref bytesRead, IntPtr.Zero);
                            if (isSuccessRead) {
                                inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.OK);
                            } else {
                                var lastWin32ErrorRead = (uint)Marshal.GetLastWin32Error();
                                var message = ParseAndReactToWin32Error(lastWin32ErrorRead);
                                ErrorInformer.AddErrorMessage("SafeFileHandleDAO.Send_with_timeOut \n" +
                                                              "Read error from " + usbPath +
                                                              " with error Code: " +
                                                              lastWin32ErrorRead + " " + message);
                                break;
                            }
                        }
                    } else {
                        var lastWin32ErrorWrite = (uint)Marshal.GetLastWin32Error();
                        var message = ParseAndReactToWin32Error(lastWin32ErrorWrite);
                        ErrorInformer.AddErrorMessage("SafeFileHandleDAO.Send_with_timeOut \n" +
                                                      "Write error from " + usbPath +
                                                      " with error Code: " +
                                                      lastWin32ErrorWrite + " "  + message);
                    }
                }
                catch (Exception e) {
                    ErrorInformer.AddException(e);
                    inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.EXCEPTION);
                }
            });
            var timeSpan = TimeSpan.FromMilliseconds(timeout);
            // The outer wait uses the same timeout as the inner loop; on expiry the stage in byte
            // 0 becomes its timeout code.
            if (!sendAndReceiveTask.Wait(timeSpan)) {
                inBuffer = SetCommunicationResult(inBuffer, expectedIncomingReportId);
                if (_logTimeout) {
                    ErrorInformer.AddErrorMessage("SafeFileHandleDAO.Send_with_timeOut \n" +
                                                  "No report " + expectedIncomingReportId + " from " + usbPath +
                                                  " within " + timeout + " ms: " + (HIDCommunicationResult)inBuffer[0]);
                }
            }

            return inBuffer;
        }

        protected static byte[] SetCommunicationResult(byte[] inBuffer, uint expectedIncomingReportId) {
            // A reply that is OK and carries the expected id is returned untouched.
            if (inBuffer[0] == (byte) EnumUtil.EnumToInt(HIDCommunicationResult.OK) && inBuffer[1] == expectedIncomingReportId) {
                return inBuffer;
            }
            // Otherwise the pending stage is mapped in place: WAIT_WRITE to TIMEOUT_WRITE,
            // WAIT_READ to TIMEOUT_READ, EXCEPTION to TIMEOUT_EXCEPTION, and anything else,
            // including OK with another report id, to TIMEOUT.
            if (inBuffer[0] == (byte) EnumUtil.EnumToInt(HIDCommunicationResult.WAIT_WRITE)) {
                inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.TIMEOUT_WRITE);
            } else if (inBuffer[0] == (byte) EnumUtil.EnumToInt(HIDCommunicationResult.WAIT_READ)) {
                inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.TIMEOUT_READ);
            } else if (inBuffer[0] == (byte) EnumUtil.EnumToInt(HIDCommunicationResult.EXCEPTION)) {
                inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.TIMEOUT_EXCEPTION);
            } else {
                inBuffer[0] = (byte) EnumUtil.EnumToInt(HIDCommunicationResult.TIMEOUT);
            }
            return inBuffer;
        }
    }
}
