/*
 * Drives USB traffic with a wheelbase device. Most public methods wrap a private worker in a
 * lambda and hand it to the DAO, either to its ordinary queue or to its unique replacement queue
 * under a command key. The "Directly" and "Synchronously" variants instead run the worker at once
 * on the caller's thread. Each worker builds a command packet, serializes it to a fixed buffer
 * size and sends it, with or without reading a reply. A reply is checked by its result code (byte
 * 0), report ID (byte 1) and command (byte 2), then deserialized from offset 1 and handed to the
 * RenroTorWheelbase for parsing. LED frames are paced against a frame-time target, split into
 * 8-bit or 16-bit colour packets, and spread over a per-frame time budget.
 * SetFrameTimeTargetAndBufferSize must run before the first LED frame, because it allocates the
 * timing history that each frame averages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.USBHandler;
using Assets.Race_Hub_Scripts.RenroTorDevices;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase;
using Mediators;
using Mediators.LedRendering;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;

namespace Assets.Race_Hub_Scripts.Services.Wheelbase
{
    public partial class WheelbaseCommunicationService
    {
        // Sequence light settings
        private const int maxStripLength = 26; // this is the maximum length of a led strip supported by the Wheelbase (in terms of light sequences)
        /// <summary>
        /// Number of colours one 8-bit LED packet carries. SendLedSequence divides the padded LED
        /// total by this to get the packet count; for 3 strips that is 78 / 18 = 4.33, rounded up
        /// to 5 packets.
        /// </summary>
        private const int ledCountPerPacket = 18;
        /// <summary>
        /// Number of colours one 16-bit LED packet carries. For the same 3 strips that is 78 / 27 =
        /// 2.89, rounded up to 3 packets.
        /// </summary>
        private const int ledCountPerPacket16Bit = 27;
        /// <summary>
        /// Every send, read and queued piece of work in this class goes through this object.
        /// </summary>
        private readonly SafeFileHandleDAOExtended DAO;
        /// <summary>
        /// Device model that receives parsed replies and holds the profiles, LEDs and the latest
        /// status packet that the methods here read back.
        /// </summary>
        private readonly RenroTorWheelbase _wheelbase;
        /// <summary>
        /// Shared table of hardware setting values, passed in by the caller and kept for the life
        /// of the service.
        /// </summary>
        private readonly ConcurrentDictionary<WheelbaseHardwareSettings, uint> _hardwareSettingsDict;
        /// <summary>
        /// Result of the 8-bit colour conversion, rebuilt from the compensated colours on each
        /// 8-bit frame.
        /// </summary>
        private System.Drawing.Color[] colors;
        
        /// <summary>
        /// Size every command packet is serialized to. The LED packets use DAO.BufferSize instead.
        /// </summary>
        private readonly uint bufferSize = RenroTorWheelbase.BufferSize;
        /// <summary>
        /// Reused 16-bit colour array. SendLedSequence replaces it only when its length differs
        /// from the LED count, so later frames write into the same array.
        /// </summary>
        private ushort[] colors555 = new ushort[168];
        /// <summary>
        /// Sum of all ten waitTimes entries, set by CalculateTotalLedTransmissionTimes.
        /// </summary>
        private int totalWaitTime;
        /// <summary>
        /// Frame stopwatch reading captured by CalculateTotalLedTransmissionTimes.
        /// </summary>
        private long totalElapsedTransmissionTime;
        /// <summary>
        /// Single packet struct reused for each 16-bit LED packet. Its header and sequence are
        /// overwritten before each serialization.
        /// </summary>
        private WheelbaseSetLedSequencePacket16Bit _packet;
        /// <summary>
        /// Ring buffer of recent frame transmission times in milliseconds.
        /// SetFrameTimeTargetAndBufferSize sizes it to about one second of frames and seeds it with
        /// 13.
        /// </summary>
        private long[] _previousTransmissionTimes;
        /// <summary>
        /// Mean of the ring buffer, recomputed at the start of each LED frame.
        /// </summary>
        private double _previousTransmissionTimesAverage;
        /// <summary>
        /// Restarted at the start of each SendLedSequence call; the packet wait times are measured
        /// against it.
        /// </summary>
        Stopwatch _stopwatchSendLedSequence = new Stopwatch();
        /// <summary>
        /// Restarted before each packet, so its reading is that one packet's build-and-send time.
        /// </summary>
        Stopwatch _stopwatchSendLedSequenceTransmissionTimes = new Stopwatch();
        /// <summary>
        /// How far the last frame's transmission time exceeded the running average, clamped to no
        /// less than 0. It is added to the elapsed time so the next frame sleeps less.
        /// </summary>
        private double _transmissionTimeDifference;
        /// <summary>
        /// Per-packet diagnostics indexed by packet number within a frame, so these four arrays
        /// hold up to ten packets per frame.
        /// </summary>
        private int[] waitTimes = new int[10];
        private long[] totalTimesAtEachPacketAfterTransmission = new long[10];
        private long[] transmissionTimesForEachPacket = new long[10];
        private long[] totalTimesForEachPacket = new long[10];
        /// <summary>
        /// Local copy of the mediator's LED buffer. SetFrameTimeTargetAndBufferSize replaces it
        /// with one built from the wheelbase LEDs.
        /// </summary>
        private LedColorBuffer _colorBufferForTransmit = new LedColorBuffer(new List<SimDeviceLed>());
        /// <summary>
        /// Next slot to overwrite in the _previousTransmissionTimes ring buffer.
        /// </summary>
        private int _previousTransmissionTimesIndex = 0;
        /// <summary>
        /// Started on the first LED frame and restarted after each frame's sleep, so it measures
        /// the time since the current frame's work began.
        /// </summary>
        private readonly Stopwatch _stopwatchLeds = new Stopwatch();
        private readonly Stopwatch _stopwatchLedsTimeBetweenCalls = new Stopwatch();
        /// <summary>
        /// Target milliseconds per LED frame. The default of 16.66 gives about 60 frames per
        /// second.
        /// </summary>
        private float _frameTimeTarget = 16.66f;
        /// <summary>
        /// Milliseconds from the frame stopwatch restart until SendLedSequence returned, for the
        /// previous frame.
        /// </summary>
        private long _ledTransmissionTimeLast = 0;
        /// <summary>
        /// Time budget over which one frame's packets are spread; it is 90 percent of the target.
        /// For 16.66 that is 14.99, truncated to 14.
        /// </summary>
        private long _safeTotalTransmissionTime = 0;
        /// <summary>
        /// When true, each LED frame is counted and an FPS message is logged about once per second.
        /// </summary>
        public bool logFps = false;
        /// <summary>
        /// Start of the current one-second FPS window. It keeps its default value until the first
        /// LED frame sets it.
        /// </summary>
        private DateTime timeLastSecondStart;

        /// <summary>
        /// Compensated colours for one frame, cleared and refilled each time. Its initial capacity
        /// is 26 * 6 = 156.
        /// </summary>
        private readonly List<Color> _colorsCompensated = new(maxStripLength * 6);
        private int _countThisSec = 0;


        /// <summary>
        /// Only stores the collaborators; nothing is sent to the device here.
        /// </summary>
        public WheelbaseCommunicationService(SafeFileHandleDAOExtended DAO, RenroTorWheelbase wheelbase, ConcurrentDictionary<WheelbaseHardwareSettings, uint> hardwareSettingsDict)
        {
            this.DAO = DAO;
            this._wheelbase = wheelbase;
            this._hardwareSettingsDict = hardwareSettingsDict;
        }

        /// <summary>
        /// Queues a generic command. Each attempt writes without reading a reply, and one failure
        /// message is logged only after every attempt has failed.
        /// </summary>
        public void SendUsbCommandWithAction(WheelbaseUsbCommand command, ushort value = 0, ushort value2 = 0, int retries = 0)
        {
            // A retries value of 0 is treated as a single attempt, so 0 gives 1 attempt and 3
            // gives up to 3.
            retries = retries == 0 ? 1 : retries;
            // The lambda captures the arguments and runs when the DAO reaches it in its queue, not
            // during this call.
            DAO.AddToQueue(() =>
            {
                WheelbaseCommandPacket usbCommand = new WheelbaseCommandPacket()
                {
                    reportID = (byte) WheelbaseReportIDs.toDevice,
                    command = (byte) command,
                    value = value,
                    value2 = value2,
                };

                bool success = false;
                for (int i = 0; i < retries; i++)
                {
                    // No reply is read, so success only means the write went through.
                    success = DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, this.bufferSize));
                    if (success) break;
                }
                if (!success)
                {
                    ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SendUsbCommand - Failed to send USB Command");
                }
            });
        }

        /// <summary>
        /// Lets a caller place any action in the same queue, so it runs after the work queued
        /// before it.
        /// </summary>
        public void AddDummyCommandToQueue(Action action)
        {
            DAO.AddToQueue(action);
        }

        /// <summary>
        /// Queues the reboot command behind any earlier queued work.
        /// </summary>
        public void EnterBootloaderWithAction()
        {
            DAO.AddToQueue(() => EnterBootloader());
        }

        /// <summary>
        /// Sends the reboot command on the caller's thread, without waiting for the queue.
        /// </summary>
        public void EnterBootloaderDirectly()
        {
            this.EnterBootloader();
        }

        /// <summary>
        /// Sends a single reboot command with no retry.
        /// </summary>
        private void EnterBootloader()
        {
            WheelbaseCommandPacket usbCommand = new WheelbaseCommandPacket()
            {
                reportID = (byte) WheelbaseReportIDs.toDevice,
                command = (byte) WheelbaseUsbCommand.reboot,
                value = 0,
                value2 = 0,
            };
            // The wheelbase is flagged as disconnected only when the write succeeds; a failed
            // write leaves the flag as it was.
            if(DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, bufferSize)))
            {
                _wheelbase.connected = false;
            }
            else
            {
                ErrorInformer.AddMessageWithTrace("WheelbaseCommunicationService.EnterBootloader - Failed to send USB Command", Environment.StackTrace);
            }
        }

        /// <summary>
        /// The callback runs on the queue after the last attempt and receives the final result,
        /// whether the save succeeded or failed.
        /// </summary>
        public void RequestSettingsSaveWithAction(Action<bool> callBack, uint retries=0)
        {
            // As with the other commands, a retries value of 0 means one attempt.
            retries = retries == 0 ? 1 : retries;
            DAO.AddToQueue(() =>
            {
                WheelbaseCommandPacket usbCommand = new WheelbaseCommandPacket()
                {
                    reportID = (byte)WheelbaseReportIDs.toDevice,
                    command = (byte)WheelbaseUsbCommand.save_settings,
                    value = 0,
                    value2 = 0,
                };

                bool success = false;
                for (int i = 0; i < retries; i++)
                {
                    success = DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, bufferSize));
                    if (success)
                    {
                        break;
                    }
                }
                if (!success)
                {
                    ErrorInformer.AddMessageWithTrace("WheelbaseCommunicationService.RequestSettingsSaveWithAction - Failed to send USB Command", Environment.StackTrace);
                }
                // Runs on the failure path too, after the error has been logged.
                callBack(success);
            });
        }

        /// <summary>
        /// With useReplacementQueue the work goes to the DAO's unique replacement queue under the
        /// GetStatus key instead of the ordinary queue.
        /// </summary>
        public void RequestStatusUpdateWithAction(uint retries = 0, bool useReplacementQueue = false, int timeout = 100)
        {
            if (useReplacementQueue)
            {
                DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus, () => RequestStatusUpdate(retries, timeout));
            }
            else
            {
                DAO.AddToQueue(() => RequestStatusUpdate(retries, timeout));
            }
        }

        /// <summary>
        /// Performs the status exchange at once on the caller's thread.
        /// </summary>
        public void RequestStatusUpdateSynchronously(uint retries = 0, int timeout = 100)
        {
            RequestStatusUpdate(retries, timeout);
        }

        /// <summary>
        /// Sends get_status and parses the first reply_status reply. The same retries count is also
        /// passed to SendDataWithReturn, so this loop's attempts come on top of whatever that call
        /// does with it.
        /// </summary>
        private void RequestStatusUpdate(uint retries = 0, int timeout = 100)
        {
            retries = retries == 0 ? 1 : retries;
            WheelbaseCommandPacket usbCommand = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.get_status,
            };

            for (int i = 0; i < retries; i++)
            {
                byte[] buffer = DAO.SendDataWithReturn(StructUtil.Serialize(usbCommand, bufferSize), WheelbaseReportIDs.incoming, retries, timeout);
                // Byte 0 is the result code, byte 1 the incoming report ID and byte 2 the
                // command. Deserializing from offset 1 starts at the report ID.
                if (buffer != null && buffer[1] == (byte)WheelbaseReportIDs.incoming)
                {
                    // A reply with the right report ID but the wrong command falls through to the
                    // log below and the next attempt.
                    if (buffer[2] == (byte)WheelbaseUsbCommand.reply_status)
                    {
                        try
                        {
                            (WheelbaseStatusReplyPacket, DateTime) packet = (StructUtil.Deserialize<WheelbaseStatusReplyPacket>(buffer, 1), System.DateTime.Now);
                            // The reply is paired with the time it was deserialized, and the
                            // wheelbase parses that pair.
                            this._wheelbase.ParseStatusReplyPacket(packet);
                        }
                        catch (Exception e)
                        {
                            ErrorInformer.AddException(e);
                            // A deserialization or parse failure is logged and the next attempt is
                            // tried.
                            continue;
                        }

                        // Stops after the first reply that parsed without an exception.
                        break;
                    }
                    
                    // A null reply or a wrong report ID skips this log and moves straight to the
                    // next attempt.
                    ErrorInformer.AddMessageWithTrace($"Failed to get status reply. Returned command value was {buffer[2]}", Environment.StackTrace);
                }
            }
        }

        /// <summary>
        /// Queues the calvelin status exchange; unlike the general status request it has no
        /// replacement-queue option.
        /// </summary>
        public void RequestCalvelinStatusUpdateWithAction(uint retries = 0)
        {
            DAO.AddToQueue(() => RequestCalvelinStatusUpdate(retries));
        }

        /// <summary>
        /// Same pattern as RequestStatusUpdate, but for calvelin_status, which expects
        /// reply_calvelin_status and uses the DAO's default timeout.
        /// </summary>
        private void RequestCalvelinStatusUpdate(uint retries = 0)
        {
            retries = retries == 0 ? 1 : retries;
            WheelbaseCommandPacket usbCommand = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.calvelin_status,
            };

            for (int i = 0; i < retries; i++)
            {
                byte[] buffer = DAO.SendDataWithReturn(StructUtil.Serialize(usbCommand, bufferSize), WheelbaseReportIDs.incoming, retries);
                if (buffer != null && buffer[1] == (byte)WheelbaseReportIDs.incoming)
                {
                    if (buffer[2] == (byte)WheelbaseUsbCommand.reply_calvelin_status)
                    {
                        try
                        {
                            _wheelbase.ParseCalvelinStatusReplyPacket(StructUtil.Deserialize<WheelbaseCalvelin_StatusReplyPacket>(buffer, 1));
                        }
                        catch (Exception e)
                        {
                            ErrorInformer.AddException(e);
                            continue;
                        }

                        break;
                    }

                    ErrorInformer.AddMessageWithTrace($"Failed to get calvelin status reply. Returned command value was {buffer[2]}", Environment.StackTrace);
                }
            }
        }

        /// <summary>
        /// With useReplacementQueue the input read goes to the replacement queue under the GetInput
        /// key.
        /// </summary>
        public void ReadHidInputWithAction(bool useReplacementQueue = false)
        {
            if (useReplacementQueue)
            {
                DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetInput, () =>
                {
                    ReadHidInput();
                });
            }
            else
            {
                DAO.AddToQueue(() =>
                {
                    ReadHidInput();
                });
            }
        }

        /// <summary>
        /// Reads input at once on the caller's thread.
        /// </summary>
        public void ReadHidInputDirectly()
        {
            ReadHidInput();
        }

        /// <summary>
        /// Refreshes latestInputReport. When the device is not operational, nothing is read and a
        /// neutral report is stored instead.
        /// </summary>
        private void ReadHidInput()
        {
            // Neutral report: X is 32768 and every other field keeps its default.
            var report = new WheelbaseHidButtonReport() { X = 32768, };

            if (_wheelbase.systemStatus != WheelbaseSystemStatus.operational)
            {
                // Update hid input report to starting positions since sometimes telemetry values are left running in the white world.
                if (_wheelbase.latestInputReport.report.X == report.X)
                {
                    return;
                }
                _wheelbase.latestInputReport = (report, System.DateTime.Now);
            }
            else
            {
                // In the operational state the joystick report is read from the device.
                byte[] buffer = DAO.ReadDataWithLoopAndRetries(WheelbaseReportIDs.joystick);
                // Either the joystick report ID or the built-in joystick report ID is accepted.
                if (buffer[1] != (byte)WheelbaseReportIDs.joystick && buffer[1] != (byte)WheelbaseReportIDs.joystickBuiltIn)
                {
                    ErrorInformer.AddMessage("Gamepad data from wheelbase was invalid");
                    return;
                }
                // Offset 2 skips both the result byte and the report ID, whereas the command
                // replies above are deserialized from offset 1, starting at the report ID.
                report = StructUtil.Deserialize<WheelbaseHidButtonReport>(buffer, 2);
                _wheelbase.latestInputReport = (report, System.DateTime.Now);
            }
        }

        /// <summary>
        /// The order matters: the raw settings are fetched first, then their bitfields are parsed,
        /// then the status is refreshed.
        /// </summary>
        public void GetHardwareSettingsWithAction()
        {
            DAO.AddToQueue(() => 
            {
                GetAllHardwareSettings();
                _wheelbase.ParseHardwareSettingsBitfields();
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Queues sending every hardware setting to the device.
        /// </summary>
        public void SendAllHardwareSettingsWithAction()
        {
            DAO.AddToQueue(() => SendAllHardwareSettings());
        }

        /// <summary>
        /// Queues a full profile re-read followed by a status refresh.
        /// </summary>
        public void GetAllProfilesWithAction()
        {
            DAO.AddToQueue(() => 
            {
                GetAllProfiles();
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Rebuilds _wheelbase.Profiles from the device. An override count replaces the status
        /// packet's profile count when that count may be stale. The add and delete paths pass the
        /// new count right after changing it, before the status has been refreshed.
        /// </summary>
        private void GetAllProfiles(int profileCountOverride=-1)
        {
            // True while fewer profiles have been read than expected, or fewer than the number of
            // default profiles.
            bool ProfilesCountTooLow()
            {
                if (profileCountOverride == -1)
                {
                    return _wheelbase.Profiles.Count < _wheelbase.latestPacket.packet.numberofprofiles ||
                           _wheelbase.Profiles.Count < _wheelbase.latestPacket.packet.defaultProfilesCount;
                }
                return _wheelbase.Profiles.Count < profileCountOverride ||
                       _wheelbase.Profiles.Count < _wheelbase.latestPacket.packet.defaultProfilesCount;
            }
        
            // Number of profile slots to read on each pass.
            var maxProfiles = profileCountOverride < 0 ? _wheelbase.latestPacket.packet.numberofprofiles : (ushort) profileCountOverride;
            int retries = 0;
            ErrorInformer.AddMessage("Getting all wheelbase profiles");
            // If the expected count is already met with an empty list (for example both counts are
            // 0), the loop never runs and Profiles stays empty.
            _wheelbase.Profiles.Clear();
            while (ProfilesCountTooLow() && retries < 3)
            {
                // Each pass reads every profile again, so a short pass's profiles are not kept twice.
                _wheelbase.Profiles.Clear();
                // Get all available profiles stored on the device
                for (ushort i = 0; i < maxProfiles; i++)
                {
                    // Each profile gets up to 3 tries with a 0.1 queue halt between them. A
                    // profile that fails all three is left out, which leaves the list short and
                    // triggers another pass.
                    for (int j = 0; j < 3; j++)
                    {
                        var profile = GetProfileData(i);
                        if (profile == null)
                        {
                            DAO.HaltQueueExecutionForTime(0.1f);
                        }
                        else
                        {
                            _wheelbase.Profiles.Add(profile);
                            break;
                        }
                    }
                }

                // Example: 4 profiles are expected but only 3 were read, so an error is logged,
                // retries becomes 1 and the whole pass repeats.
                if (ProfilesCountTooLow())
                {
                    ErrorInformer.AddErrorWithTrace($"Getting wheelbase profiles returned the incorrect amount of profiles | count: {_wheelbase.Profiles.Count}, should be {_wheelbase.latestPacket.packet.numberofprofiles}", null);
                    retries++;
                }
            }

            // Reached with a value of 3 only when all three passes came up short.
            if (retries == 3)
            {
                ErrorInformer.AddErrorWithTrace("Getting wheelbase profile count still not correct after retries - disposing", null);
                // After three short passes the wheelbase object is disposed.
                _wheelbase.Dispose();
            }
        }

        /// <summary>
        /// The event fires after SendProfile whether or not the send worked, because its result is
        /// not checked here.
        /// </summary>
        public void SendProfileWithAction(int profileIndex, bool triggerEvent = false)
        {
            DAO.AddToQueue(() => 
            { 
                SendProfile(profileIndex, -1);
                if (triggerEvent)
                {
                    _wheelbase.OnProfileChangedEvent(profileIndex);
                }
            });
        }

        /// <summary>
        /// Switches the active profile, then refreshes the status so the wheelbase reflects the
        /// change.
        /// </summary>
        public void SetActiveProfileWithAction(int profileIndex)
        {
            DAO.AddToQueue(() =>
            {
                SetActiveProfile(profileIndex);
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// The index is cast to ushort and sent without a range check; the caller's value goes to
        /// the device as given.
        /// </summary>
        private bool SetActiveProfile(int profileIndex)
        {
            var usbCommand = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.set_active_profile,
                value = (ushort)profileIndex,
            };

            bool success = DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, bufferSize));
            if (!success)
            {
                ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetActiveProfile - Unsuccessful data transmission. byte store was not sent");
            }
            return success;
        }

        /// <summary>
        /// Changes the profile count, then refreshes the status.
        /// </summary>
        public void SetNumberOfProfilesWithAction(int numberOfProfiles)
        {
            DAO.AddToQueue(() =>
            {
                SetNumberOfProfiles(numberOfProfiles);
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Sets the device's profile count, clamping anything below 1 up to 1.
        /// </summary>
        private bool SetNumberOfProfiles(int numberOfProfiles)
        {
            numberOfProfiles = numberOfProfiles < 1 ? 1 : numberOfProfiles;//Can have profile count of 1 in order to delete profiles
            var usbCommand = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.set_number_of_profiles,
                value = (ushort)numberOfProfiles,
            };

            bool success = DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, bufferSize));
            if (!success)
            {
                ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetNumberOfProfiles - Unsuccessful data transmission. New number of profiles was not sent");
            }
            return success;
        }

        /// <summary>
        /// Sets the default profile, then refreshes the status.
        /// </summary>
        public void SetDefaultProfileWithAction(int profileIndex)
        {
            DAO.AddToQueue(() =>
            {
                SetDefaultProfile(profileIndex);
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// An index outside the locally held profile list falls back to 0. With 3 profiles, both 5
        /// and -1 become 0.
        /// </summary>
        private bool SetDefaultProfile(int profileIndex)
        {
            profileIndex = profileIndex < _wheelbase.Profiles.Count && profileIndex >= 0 ? profileIndex : 0;
            var usbCommand = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.set_default_profile,
                value = (ushort)profileIndex,
            };

            bool success = DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, bufferSize));
            if (!success)
            {
                ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetNumberOfProfiles - Unsuccessful data transmission. New number of profiles was not sent");
            }
            return success;
        }

        /// <summary>
        /// The order of the steps matters. The profile is appended locally, written to the new last
        /// slot, the count is raised, and the new profile is made active. The profiles can then be
        /// re-read with the new count as an override, because the cached status still holds the old
        /// count. The event uses CurrentProfile after the status refresh. Example: 3 profiles
        /// become 4, so slot 3 is written, the count is set to 4 and index 3 becomes active.
        /// </summary>
        public void AddProfileWithAction(WheelbaseProfile profileToAdd, bool triggerEvent=true, bool getAllProfiles=true)
        {
            DAO.AddToQueue(() =>
            {
                _wheelbase.Profiles.Add(profileToAdd);
                int profileCount = _wheelbase.Profiles.Count;
                SendProfile(profileCount - 1);//-1 as we need to convert count to index
                SetNumberOfProfiles(profileCount);
                SetActiveProfile(profileCount - 1);
                if (getAllProfiles)
                {
                    GetAllProfiles(profileCount);
                }
                RequestStatusUpdate();
                if (triggerEvent)
                {
                    _wheelbase.OnProfileChangedEvent(_wheelbase.CurrentProfile);
                }
            });
        }

        /// <summary>
        /// The status refresh and the event happen only when DeleteProfile accepted the index.
        /// </summary>
        public void DeleteProfileWithAction(int profileIndex)
        {
            DAO.AddToQueue(() => { if (!DeleteProfile(profileIndex)) return; RequestStatusUpdate(); _wheelbase.OnProfileChangedEvent(_wheelbase.CurrentProfile); });
        }

        /// <summary>
        /// Deletes a user profile by shifting every later profile down one slot on the device, then
        /// lowering the count and re-reading the profiles. Indices past the end, and default
        /// profiles below defaultProfilesCount, are rejected with a message.
        /// </summary>
        private bool DeleteProfile(int profileIndex)
        {
            int profileCount = _wheelbase.Profiles.Count;
            if (profileIndex >= profileCount)
            {
                ErrorInformer.AddMessageWithTrace($"Index too large. Received index = {profileIndex} | Max index = {profileCount-1}", Environment.StackTrace);
                return false;
            }

            if (profileIndex < _wheelbase.latestPacket.packet.defaultProfilesCount)
            {
                ErrorInformer.AddMessageWithTrace($"Index points to read-only profile. Received index = {profileIndex} | Read-only profiles are located below index {_wheelbase.latestPacket.packet.defaultProfilesCount}", Environment.StackTrace);
                return false;
            }
            // -1 in the desired profile index because profile count is not indexed. e.g. count = 3 -> only index [0,1,2] are valid
            
            if (profileIndex != profileCount - 1)
            {
                // Example: with 5 profiles, deleting index 2 writes profile 3 into slot 2 and
                // profile 4 into slot 3, and the count then becomes 4.
                for (int i = profileIndex; i < profileCount - 1; i++)
                {
                    //need to move up all profiles higher than "profileToDelete" variable down to fill that profile spot
                    int profileToSend = i + 1;
                    SendProfile(profileToSend, i);
                    // If the moved profile was the default, the default index moves with it.
                    // defaultProfileIndex comes from the cached status packet and is not refreshed
                    // inside this loop.
                    if (_wheelbase.latestPacket.packet.defaultProfileIndex == profileToSend)
                    {
                        bool defaultProfileSet = SetDefaultProfile(i);//Keep track of default profiles
                        if (!defaultProfileSet)
                        {
                            ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.DeleteProfile - Failed to set default profile. Disposing device");
                            _wheelbase.Dispose();
                            // Once the device has been disposed, the remaining shifts are
                            // abandoned; the count is still lowered and the profiles re-read
                            // below.
                            break;
                        }
                    }
                    // The active profile follows its profile down to the new slot.
                    if(_wheelbase.CurrentProfile == profileToSend) SetActiveProfile(i);//Keep track of currently active profile
                }
            }
            else
            {
                // Deleting the last profile needs no shifting; the profile before it is made
                // active, whichever profile was active before.
                SetActiveProfile(profileIndex - 1);//If we are deleting the last profile - set active to last -1
            }
            // Lowering the count drops the now-duplicated last slot. The re-read uses the new
            // count as an override, because the cached status is not refreshed until the caller's
            // RequestStatusUpdate.
            SetNumberOfProfiles(profileCount - 1);
            GetAllProfiles(profileCount - 1);
            return true;
        }

        /// <summary>
        /// Runs the high-torque handshake, then refreshes the status.
        /// </summary>
        public void ActivateHighTorqueWithAction()
        {
            DAO.AddToQueue(() => { ActivateHighTorque(); RequestStatusUpdate(); });
        }

        /// <summary>
        /// Challenge–response handshake. It names the ENABLE_INTERNAL_TORQUE_CONTROL register in a
        /// settings packet, then polls the read command for a success reply. It takes values[0] of
        /// that reply as the challenge and writes the computed answer back to the same register.
        /// </summary>
        private unsafe void ActivateHighTorque(bool disableStandby = false)
        {
            var usbCommand = CreateWheelbaseSetSettingsDataPacket(new List<int>() { (int)WheelbaseSmpRegister.ENABLE_INTERNAL_TORQUE_CONTROL });
            usbCommand.value2 = 107;

            bool sendResult = DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, bufferSize));
            // The 10 ms pause happens whether or not the send succeeded.
            System.Threading.Thread.Sleep(10);
            if (!sendResult)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - Sending start_read_drive_params command failed", null);
                return;
            }
            
            var verifyCommand = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.read_drive_parameters_for_ht_challenge_spec_ver200,
            };

            // This buffer is replaced on the first loop pass.
            var buffer = new byte[bufferSize + 1];
            // Up to 5 read attempts, stopping at the first reply that has the incoming report ID
            // and the success command.
            for (var i = 0; i < 5; i++)
            {
                buffer = DAO.SendDataWithReturn(StructUtil.Serialize(verifyCommand, bufferSize), WheelbaseReportIDs.incoming);
                if (buffer != null && buffer[1] == (byte)WheelbaseReportIDs.incoming && buffer[2] == (byte)WheelbaseUsbCommand.success_start_read_drive_parameters_spec_ver200)
                {
                    break;
                }
            }
            // The checks are repeated because the loop can also end by running out of attempts.
            if (buffer == null || buffer[1] != (byte)WheelbaseReportIDs.incoming || buffer[2] != (byte)WheelbaseUsbCommand.success_start_read_drive_parameters_spec_ver200)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - Activate High Torque command failed during read of parameters" + $"\nExpected {(int)WheelbaseUsbCommand.success_start_read_drive_parameters_spec_ver200} but got {buffer?[2]}", null);
                return;
            }

            // The reply itself becomes the outgoing packet. Its header and its first address and
            // value are overwritten, so it goes back as a set_smp_register write carrying the
            // answer.
            usbCommand = StructUtil.Deserialize<WheelbaseSetSettingsDataPacket>(buffer, 1);
            var challengeAnswer = CalculateHighTorqueChallengeAnswer((uint)usbCommand.values[0]);
            usbCommand.reportID = (byte)WheelbaseReportIDs.toDevice;
            usbCommand.command = (byte)WheelbaseUsbCommand.set_smp_register;
            usbCommand.value2 = 107;
            usbCommand.addrs[0] = (int)WheelbaseSmpRegister.ENABLE_INTERNAL_TORQUE_CONTROL;
            usbCommand.values[0] = (int)challengeAnswer;

            if (!DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, bufferSize)))//Seen that the set_smp_register command takes a bit before applying - after restart the race hub should show it in the debug panel as "1"
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - Sending Challenge response failed", null);
            }
        }

        /// <summary>
        /// Writes the torque-control register, then refreshes the status.
        /// </summary>
        public void DisableHighTorqueModeWithAction()
        {
            DAO.AddToQueue(() => { DisableHighTorqueMode(); RequestStatusUpdate(); });
        }

        /// <summary>
        /// A single write to the torque-control register, with no challenge and no read. values[0]
        /// keeps its default, so that is the value written.
        /// </summary>
        private unsafe void DisableHighTorqueMode()
        {
            var usbCommand = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.set_smp_register,
                value2 = 107,
            };
            usbCommand.addrs[0] = (int)WheelbaseSmpRegister.ENABLE_INTERNAL_TORQUE_CONTROL;

            if (!DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, bufferSize)))
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.DisableHighTorqueMode - Sending disable High Torque command failed", null);
            }
        }

        /// <summary>
        /// Maps a 32-bit challenge to its answer. Two rounds each XOR together the input's XOR with
        /// a constant, two products, and a shifted product. A result of 0 is replaced by 1, and
        /// only the low 29 bits are returned.
        /// </summary>
        private static uint CalculateHighTorqueChallengeAnswer(uint challenge)
        {
            uint C = challenge;
            //First round
            C = ((C ^ 0x087E95D6u /*142513622*/) & 0xFFFFFFFFu) ^ ((C * 0x5CB6u /*23734*/) & 0xFFFFFFFFu) ^ (((C * 0x2174u + 0x4062u /*16482*/ & 0xFFFFFFFFu) ^ 0x0123ACD4u /*19115220*/)) ^ (((C * 0x7u) << 14) & 0xFFFFFFFFu);
            //Second round
            C = ((C ^ 0x61F337A7u /*1643329447*/) & 0xFFFFFFFFu) ^ ((C * 0x30Eu /*782*/) & 0xFFFFFFFFu) ^ (((C * 0x2be2u + 0x114Bu /*4427*/ & 0xFFFFFFFFu) ^ 0x082D5F6Eu /*137191278*/)) ^ (((C * 0x8u) << 15) & 0xFFFFFFFFu);
            //Third round
            if (C == 0)
            {
                // The zero check runs before the mask below, so it looks at all 32 bits.
                C = 1;
            }
            
            // Keeps the low 29 bits.
            C &= 0x1FFFFFFF;

            return C;
        }

        /// <summary>
        /// With useReplacementQueue the colour change is keyed under SetAllLeds in the replacement
        /// queue.
        /// </summary>
        public void SetLedColorWithAction(Color color, bool useReplacementQueue = false)
        {
            if (useReplacementQueue)
            {
                DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetAllLeds, () => { SetAllLeds(color); });
            }
            else
            {
                DAO.AddToQueue(() => { SetAllLeds(color); });
            }
        }

        /// <summary>
        /// Queues a read of all LED states.
        /// </summary>
        public void GetAllLedsWithAction()
        {
            DAO.AddToQueue(() => GetAllLeds());
        }

        /// <summary>
        /// Retries are normalized here and again in the worker; either way, 0 means one attempt.
        /// </summary>
        public void GetProfileStoreHeaderWithAction(uint retries = 0)
        {
            retries = retries == 0 ? 1 : retries;
            DAO.AddToQueue(() => GetProfileStoreHeader(retries));
        }

        /// <summary>
        /// Reads the profile store header. It checks the result code first, then the command in the
        /// deserialized packet, and stores the header only when both match.
        /// </summary>
        private void GetProfileStoreHeader(uint retries = 0)
        {
            retries = retries == 0 ? 1 : retries;
            var usbCommand = new WheelbaseSetSettingsDataPacket()
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.get_profile_store_header,
            };

            var buffer = DAO.SendDataWithReturn(StructUtil.Serialize(usbCommand, bufferSize), WheelbaseReportIDs.incoming, retries);
            // A null reply counts as DeviceNotConnected; otherwise byte 0 holds the result code.
            var success = buffer == null ? CommunicationResult.DeviceNotConnected : (CommunicationResult)buffer[0];
            if (success != CommunicationResult.Success)
            {
                ErrorInformer.AddErrorWithTrace($"Getting profile store header for wheelbase failed. Com result: {success}", null);
                return;
            }
            var packet = StructUtil.Deserialize<WheelbaseProfileStoreHeaderPacket>(buffer, 1);
            if (packet.command != (byte) WheelbaseUsbCommand.profile_store_header)
            {
                ErrorInformer.AddErrorWithTrace($"Getting profile store header for wheelbase failed. returned command: {(WheelbaseUsbCommand)packet.command}", null);
                return;
            }
            // Reached only when both checks passed.
            _wheelbase.ProfileStoreHeader = packet.profileHeader;
        }

        /// <summary>
        /// The replacement path goes through DAO.SendAllLeds rather than the keyed replacement
        /// queue that the other methods use.
        /// </summary>
        public void SendAllLedsWithAction(bool useReplacementQueue = false, bool use16BitColors = false)
        {
            if (useReplacementQueue)
            {
                DAO.SendAllLeds(() => SendLedLightSequenceByStrip(use16BitColors));
            }
            else
            {
                DAO.AddToQueue(() => SendLedLightSequenceByStrip(use16BitColors));
            }
        }

        /// <summary>
        /// Sends a list of colors to the device
        /// </summary>
        /// <param name="colorsCompensated"></param>
        private void SendLedSequence(List<Color> colorsCompensated, bool use16BitColors = false)
        {
            // Colors has 26 LEDs for each of the led strip on the device...
            // Each packaged LED sequence package can only carry 18 colors, so we need 26 * totalLedStrips / 18 packages

            // We always have at least 2 strips of leds (color and buttons) even when no external strips are installed
            if (_wheelbase.Leds.Count == 0)
            {
                // With no LEDs there is nothing to index, since the code below reads
                // _wheelbase.Leds[0].
                ErrorInformer.AddErrorWithTrace($"No Leds defined on this wheelbase: {_wheelbase.GetDeviceName()} | Can't send LED sequence", null);
                return;
            }

            // Every strip counts as a full 26 LEDs whatever its real length, so 2 strips give 52
            // colour slots.
            int totalLedCount = WheelbaseCommunicationService.maxStripLength * _wheelbase.LedStripCount;
            int deviceLedIndex = 0;
            int currentStripIndex = 0;
            var deviceStripLength = _wheelbase.LedStripLength;

            // First Wheelbase LED
            WheelbaseLed firstWheelbaseLed = (WheelbaseLed)_wheelbase.Leds[0];

            // Determine how many packages we need to send

            var ledsPerPacket = use16BitColors ? ledCountPerPacket16Bit : ledCountPerPacket;
            // For 52 slots this is ceil(52 / 18) = 3 packets in 8-bit mode and ceil(52 / 27) = 2
            // in 16-bit mode.
            int packagesToBeSent = (int)Math.Ceiling((float)totalLedCount / ledsPerPacket);
            
            if (!use16BitColors)
            {
                // The 8-bit path allocates a new System.Drawing.Color array each frame.
                colors = colorsCompensated.Select(ConverterUtil.ConvertUnityColorToSystemColor).ToArray();
            }
            else
            {
                // The 16-bit array is reallocated only when the LED count changes, then filled in
                // place.
                if (colors555.Length != _wheelbase.Leds.Count)
                {
                    colors555 = new ushort[_wheelbase.Leds.Count];
                }
                ConverterUtil.ConvertUnityColorArrToRgb555Arr(colorsCompensated, colors555);
            }

            // The stopwatch is restarted once per frame; each packet's wait is computed from its
            // running total.
            _stopwatchSendLedSequence.Restart();
            for (int i = 0; i < packagesToBeSent; i++)
            {
                
                _stopwatchSendLedSequenceTransmissionTimes.Restart();
                bool result;
                if (!use16BitColors)
                {
                    // The strip and LED positions are passed by ref, so whatever the builder
                    // leaves in them carries over to the next packet's call.
                    result = BuildAndSendLedSequencePacket(colors, totalLedCount, i, firstWheelbaseLed, deviceStripLength, packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);;
                    
                }
                else
                {
                    result = BuildAndSendLedSequencePacket16Bit(colors555, totalLedCount, i, firstWheelbaseLed, deviceStripLength, packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
                }
                // Records how long this packet's build and send took.
                transmissionTimesForEachPacket[i] = _stopwatchSendLedSequenceTransmissionTimes.ElapsedMilliseconds;
                if (result)
                {
                    // Spreads the remaining packets over the frame budget by sleeping after each
                    // successful packet.
                    int waitTime = GetWaitTimeUntilNextPacket(i, packagesToBeSent, _stopwatchSendLedSequence.ElapsedMilliseconds);
                    waitTimes[i] = waitTime;
                    totalTimesAtEachPacketAfterTransmission[i] = _stopwatchSendLedSequence.ElapsedMilliseconds;
                    if (waitTime > 0)
                    {
                        System.Threading.Thread.Sleep(waitTime);
                    }
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace($"Wheelbase - Failed to send LED sequence packet {i}", null);
                    // The first failed packet ends the frame; later packets are not sent.
                    return;
                }
            }
        }

        /// <summary>
        /// Turns the cumulative per-packet timestamps into per-packet durations, for example [3, 8,
        /// 14] becomes [3, 5, 6]. The wait sum covers all ten entries, not only the first
        /// packagesToBeSent.
        /// </summary>
        private void CalculateTotalLedTransmissionTimes(int packagesToBeSent)
        {
            totalTimesForEachPacket[0] = totalTimesAtEachPacketAfterTransmission[0];
            for (int i = 1; i < packagesToBeSent; i++)
            {
                totalTimesForEachPacket[i] = totalTimesAtEachPacketAfterTransmission[i] -
                                                 totalTimesAtEachPacketAfterTransmission[i - 1];
            }

            totalElapsedTransmissionTime = _stopwatchSendLedSequence.ElapsedMilliseconds;
            totalWaitTime = waitTimes.Sum();

        }

        /// <summary>
        /// Splits the unused budget evenly over the remaining packets, counting the one just sent,
        /// minus 1 ms. The result is clamped to between 0 and the budget.
        /// </summary>
        private int GetWaitTimeUntilNextPacket(int index, int packagesToBeSent, long timeSpentSoFar)
        {
            int remainingTransmissions = packagesToBeSent - index;
            // Remaining milliseconds of the per-frame budget; this goes negative once the frame
            // has run over budget.
            long remainingFrameTimeTarget = _safeTotalTransmissionTime - timeSpentSoFar;
            
            if (remainingFrameTimeTarget == 0)
            {
                return 0;
            }
            // Example: budget 14 ms, packet 0 of 3 finished at 2 ms. The remainder is 12, 12 / 3 =
            // 4 by integer division, minus 1 gives a 3 ms sleep. If 16 ms had already passed, -2 /
            // 3 - 1 is clamped to 0.
            return (int)Math.Min(Math.Max((int)(remainingFrameTimeTarget / remainingTransmissions) - 1, 0), _safeTotalTransmissionTime);
        }

        /// <summary>
        /// Builds and sends one 8-bit packet. The packet that the builder marks with refreshLeds ==
        /// 1 is sent with a reply read; all others are written without reading.
        /// </summary>
        private bool BuildAndSendLedSequencePacket(IReadOnlyList<System.Drawing.Color> colors, int ledCountTotal, int i, WheelbaseLed firstWheelbaseLed, int deviceStripLength,
            int packagesToBeSent, ref int currentStripIndex, ref int deviceLedIndex)
        {
            var packet = new WheelbaseSetLedSequencePacket()
            {
                reportID = (byte) WheelbaseReportIDs.toDevice,
                command = (byte) WheelbaseUsbCommand.set_led_sequence,
                value1 = 2, // 2 = 8 bit colors
                ledLightSequence = SetLedSequencePacket(colors, ledCountTotal, i, firstWheelbaseLed, deviceStripLength, 
                    packagesToBeSent, ref currentStripIndex, ref deviceLedIndex),
            };
            // Serialized to the DAO's buffer size rather than bufferSize.
            byte[] buffer = StructUtil.Serialize(packet, DAO.BufferSize);

            // change refresh rate if this is the last packet
            if (packet.ledLightSequence.refreshLeds == 1)
            {
                // A null reply is treated as DeviceNotConnected; otherwise byte 0 is the result
                // code.
                var success = DAO.SendDataWithReturn(buffer, WheelbaseReportIDs.incoming)?[0] ?? (byte)CommunicationResult.DeviceNotConnected;
                if (success == (byte)CommunicationResult.Success)
                {
                    return true;
                }
                else
                    ErrorInformer.AddErrorWithTrace($"Wheelbase - Didn't get response after sending last LED packet. Com result: {(CommunicationResult)success}", null);
                    // The else covers only the log line, so this return runs for every non-success
                    // result.
                    return false;
            }

            // Send LED data
            if (DAO.SendDataNoRead(buffer))
            {
                return true;
            }
            ErrorInformer.AddErrorWithTrace($"Wheelbase - Failed to send LED sequence", null);
            return false;
            
        }
        /// <summary>
        /// 16-bit counterpart of the 8-bit builder. It fills the shared _packet, and expects the
        /// marked packet's reply to be a status reply, which is parsed into the wheelbase.
        /// </summary>
        private bool BuildAndSendLedSequencePacket16Bit(ushort[] colorsShifted, int ledCountTotal, int i, WheelbaseLed firstWheelbaseLed, int deviceStripLength,
            int packagesToBeSent, ref int currentStripIndex, ref int deviceLedIndex)
        {
            _packet.reportID = (byte)WheelbaseReportIDs.toDevice;
            _packet.command = (byte)WheelbaseUsbCommand.set_led_sequence;
            // Value 3 is used here, where the 8-bit packet sends 2.
            _packet.value1 = 3;
            _packet.ledLightSequence = SetLedSequencePacket16Bit(colorsShifted, ledCountTotal, i, firstWheelbaseLed, deviceStripLength,
                packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
            
            // As in the 8-bit path, this serializes to DAO.BufferSize.
            var buffer = StructUtil.Serialize(_packet, DAO.BufferSize);
            // change refresh rate if this is the last packet
            if (_packet.ledLightSequence.refreshLeds == 1)
            {
                var reply = DAO.SendDataWithReturn(buffer, WheelbaseReportIDs.incoming);
                if (reply == null)
                {
                    ErrorInformer.AddErrorWithTrace($"Wheelbase - Didn't get response after sending last LED packet. Return buffer was null", null);
                    return false;
                }

                // Byte 0 holds the result code and byte 2 the command of the reply.
                var result = (CommunicationResult)reply[0];
                var command = (WheelbaseUsbCommand) reply[2];
                if (result == CommunicationResult.Success && command == WheelbaseUsbCommand.reply_status)
                {
                    var packet = (StructUtil.Deserialize<WheelbaseStatusReplyPacket>(reply, 1), System.DateTime.Now);
                    // This marked packet's reply doubles as a status update for the wheelbase.
                    _wheelbase.ParseStatusReplyPacket(packet);
                    return true;
                }
                else
                    ErrorInformer.AddErrorWithTrace($"Wheelbase - Didn't get response after sending last LED packet. Com result: {result}", null);
                // Reached for any result other than a successful reply_status.
                return false;
            }

            // Send LED data
            if (DAO.SendDataNoRead(buffer))
            {
                return true;
            }
            ErrorInformer.AddErrorWithTrace($"Wheelbase - Failed to send LED sequence", null);
            return false;
        }

        /// <summary>
        /// Resets all LED pacing state for a new frame target. Example: 16.66 gives 1000 / 16.66 =
        /// 60.02, so 60 history slots seeded with 13, and a budget of 14.99 truncated to 14. The
        /// transmit buffer takes its LED layout from _wheelbase.Leds at the time of this call.
        /// </summary>
        public void SetFrameTimeTargetAndBufferSize(float frameTimeTarget)
        {
            _frameTimeTarget = frameTimeTarget;
            _previousTransmissionTimes = Enumerable.Repeat((long)(13), (int)(1000 / _frameTimeTarget)).ToArray();
            _previousTransmissionTimesAverage = 0;
            _transmissionTimeDifference = 0;
            _previousTransmissionTimesIndex = 0;
            _ledTransmissionTimeLast = 0;
            _safeTotalTransmissionTime = (long)(frameTimeTarget * 0.9f);
            _colorBufferForTransmit = new LedColorBuffer(_wheelbase.Leds);
        }

        /// <summary>
        /// One paced LED frame. It updates the transmission-time history, sleeps out what is left
        /// of the frame target, copies the mediator's colours into the wheelbase LEDs, compensates
        /// them, sends the packets and records how long that took.
        /// </summary>
        private void SendLedLightSequenceByStrip(bool use16BitColors=false)
        {
            //If the stopwatch has not been started yet we need to start it

            if (!_stopwatchLeds.IsRunning)
            {
                // The stopwatch runs from the first frame onward and is only restarted after that.
                _stopwatchLeds.Start();
            }
            
            // Throws if SetFrameTimeTargetAndBufferSize has not allocated the history yet.
            _previousTransmissionTimesAverage = _previousTransmissionTimes.Average();
            _transmissionTimeDifference = Math.Min(Math.Max(_ledTransmissionTimeLast - _previousTransmissionTimesAverage, 0), double.MaxValue);
            // The last time enters the history only if its slot is empty or it did not overshoot
            // the average by 1.5 times the average or more. With an average of 13, a time of 40
            // (overshoot 27, not under 19.5) is left out, while 20 (overshoot 7) is stored.
            if (_previousTransmissionTimes[_previousTransmissionTimesIndex] == 0 || _transmissionTimeDifference < _previousTransmissionTimesAverage * 1.5)
            {
                _previousTransmissionTimes[_previousTransmissionTimesIndex] = _ledTransmissionTimeLast;
                _previousTransmissionTimesIndex++;
                if (_previousTransmissionTimesIndex >= _previousTransmissionTimes.Length)
                {
                    _previousTransmissionTimesIndex = 0;
                }
            }
            
            // Time already used in this frame, plus the previous frame's overshoot so that a slow
            // frame is followed by a shorter sleep.
            double elapsedTimeLedLightSequence = _stopwatchLeds.ElapsedMilliseconds + _transmissionTimeDifference;
            
            if (elapsedTimeLedLightSequence < _frameTimeTarget)
            {
                // Example: target 16.66, stopwatch at 5, overshoot 2, giving 7 elapsed and 9.66
                // remaining, truncated to a 9 ms sleep.
                long sleepTime = (long)Math.Min(Math.Max(_frameTimeTarget - elapsedTimeLedLightSequence, 0), _frameTimeTarget);

                if (sleepTime > 0)
                {
                    Thread.Sleep((int)sleepTime);
                }
            }
            else
            {
                Math.Min(Math.Max(_frameTimeTarget - elapsedTimeLedLightSequence, 0), _frameTimeTarget);
            }

            // The restart comes after the sleep, so _ledTransmissionTimeLast below measures only
            // the copy, conversion and send.
            _stopwatchLeds.Restart();

            // The flag is cleared right after the copy and before the USB send, so the send works
            // from the local copy rather than the shared buffer.
            LedColorBuffer buffer = LedMediatorWheelbase.GetBufferForTransmission();
            _colorBufferForTransmit.CopyColorsFromBuffer(buffer);
            buffer.isBeingTransmitted = false;

            var colorsInBuffer = _colorBufferForTransmit.GetBuffer();
            // Colours are written into _wheelbase.Leds by position, so the LED list must have at
            // least as many entries as the buffer.
            for (int i = 0; i < colorsInBuffer.Count; i++)
            {
                var ledUpdate = colorsInBuffer[i];
                _wheelbase.Leds[i] = ledUpdate;
            }
            
            _colorsCompensated.Clear();
            // Each LED colour goes through GetLEDColor before it is sent.
            _colorsCompensated.AddRange(_wheelbase.Leds.Select(t => ColorUnityColorToLEDConversionUtil.GetLEDColor(t.Color)));
            SendLedSequence(_colorsCompensated, use16BitColors);
            _ledTransmissionTimeLast = _stopwatchLeds.ElapsedMilliseconds;
            // The first frame opens the first one-second FPS window.
            if (timeLastSecondStart == default)
            {
                timeLastSecondStart = DateTime.Now;
            }

            if (logFps)
            {
                _countThisSec++;
                // Returning here is harmless because nothing follows the logging block.
                if ((DateTime.Now - timeLastSecondStart).TotalSeconds < 1)
                {
                    return;
                }

                ErrorInformer.AddMessage($"Wheelbase LED FPS: {_countThisSec}");

                timeLastSecondStart = DateTime.Now;
                _countThisSec = 0;
            }

        }

        /// <summary>
        /// With useReplacementQueue the read is keyed under GetSmpRegister in the replacement
        /// queue.
        /// </summary>
        public void GetSmpRegistersWithAction(List<int> registersToReadList, bool useReplacementQueue = false)
        {
            if (useReplacementQueue)
            {
                DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetSmpRegister, () =>
                {
                    GetSmpRegisters(registersToReadList);
                });
            }
            else
            {
                DAO.AddToQueue(() =>
                {
                    GetSmpRegisters(registersToReadList);
                });
            }
        }

        /// <summary>
        /// Two-step register read. It sends a request that names the registers, then polls the read
        /// command up to 5 times with a 5 ms sleep before each try. A reply is accepted only when
        /// its report ID and command match and its echoed addresses equal the requested ones;
        /// otherwise the method returns null.
        /// </summary>
        private unsafe WheelbaseSetSettingsDataPacket? ReadWheelbaseSetSettingsDataPacket(List<int> registersToReadList)
        {
            var usbCommand = CreateWheelbaseSetSettingsDataPacket(registersToReadList);
            if (!DAO.SendDataNoRead(StructUtil.Serialize(usbCommand, bufferSize)))
            {
                ErrorInformer.AddErrorWithTrace($"WheelbaseCommunicationService.GetSMPRegisters - Sending start_read_drive_params command failed", null);
                return null;
            }
            //Call to read will be put to sleep, which looks like it can be called too often
            var verifyCommand = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.toDevice,
                command = (byte)WheelbaseUsbCommand.read_drive_parameters_for_ht_challenge_spec_ver200,
            };
            // Serialized once and reused for every poll.
            var verifyBuffer = StructUtil.Serialize(verifyCommand, bufferSize);
            WheelbaseSetSettingsDataPacket packet = new WheelbaseSetSettingsDataPacket();
            var buffer = new byte[bufferSize + 1];
            for (var i = 0; i < 5; i++)
            {
                Thread.Sleep(5);

                buffer = DAO.SendDataWithReturn(verifyBuffer, WheelbaseReportIDs.incoming);
                if (buffer == null)
                {
                    // A null reply uses up one attempt without being deserialized.
                    continue;
                }
               
                packet = StructUtil.Deserialize<WheelbaseSetSettingsDataPacket>(buffer, 1);
                // Compares the requested register list against the addresses that the reply echoed
                // back.
                var registersCorrect = ValidateReturnedSmpRegisters(registersToReadList, packet.addrs);

                if (buffer[1] == (byte)WheelbaseReportIDs.incoming &&
                    buffer[2] == (byte)WheelbaseUsbCommand.success_start_read_drive_parameters_spec_ver200 &&
                    registersCorrect)
                {
                    break;
                }
            }
            // The last attempt's reply is checked as each attempt is, so a packet whose addresses
            // never matched is not returned.
            if (buffer == null || buffer[1] != (byte)WheelbaseReportIDs.incoming || buffer[2] != (byte)WheelbaseUsbCommand.success_start_read_drive_parameters_spec_ver200 ||
                !ValidateReturnedSmpRegisters(registersToReadList, packet.addrs))
            {
                ErrorInformer.AddErrorWithTrace($"WheelbaseCommunicationService.GetSMPRegisters - Get SMP Registers command failed during read of parameters" +
                                                $"\nExpected {(int)WheelbaseUsbCommand.success_start_read_drive_parameters_spec_ver200} but got {buffer?[2]}", null);
                return null;
            }
            return packet;
        }

        /// <summary>
        /// Compares each requested register with the received address at the same position. Extra
        /// received addresses are ignored and an empty list returns true. The pointer must hold at
        /// least as many entries as the list.
        /// </summary>
        private unsafe bool ValidateReturnedSmpRegisters(List<int> registersToReadList, ushort* receivedRegisters)
        {
            var anyMismatch =  registersToReadList.Where((t, i) => t != receivedRegisters[i]).Any();
            return !anyMismatch;
        }
    }
}
