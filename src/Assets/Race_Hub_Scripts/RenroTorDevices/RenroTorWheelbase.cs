/*
 * Models a USB wheelbase device. It holds the latest status, hardware settings, profiles and LEDs,
 * and sends changes to the device through a WheelbaseCommunicationService built over a
 * SafeFileHandleDAOExtended command queue. Initialize runs on a background task that queues
 * status, identity, profile, hardware-setting, input and LED requests, and waits for the queue to
 * drain at two points before moving the device to connected. Incoming status packets go through
 * ParseStatusReplyPacket, which compares each one with the previous packet in latestPacket to log
 * fault changes and raise profile and high-torque events. Setting properties and indexers edit
 * _hardwareSettingsDict, which is also handed to the communication service, and then resend all
 * hardware settings. Saving, reset and disposal coordinate through SaveCommandInQueue,
 * SaveInProgress and the DAO queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Text;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.SoftwareUpdate;
using Microsoft.Win32.SafeHandles;
using QuavaVex.RenroTorDevices.Devices;
using Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.StatusHolders;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions;
using Assets.Race_Hub_Scripts.Services.Wheelbase;
using Assets.Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using QuavaVex.RenroTorDevices.Manager;

namespace Assets.Race_Hub_Scripts.RenroTorDevices
{
	/// <summary>
	/// Base for concrete wheelbases, which supply the LED strip geometry and the torque constant.
	/// The torque and slew-rate limits have defaults that subclasses may override.
	/// </summary>
	public abstract class RenroTorWheelbase : RenroTorDevice
	{
		public const uint BufferSize = 61;               // USB input buffer size in bytes.

		public const ushort ActivateHighTorqueModeChallengeValue = 6071;
		/// <summary>
		/// Profile slots below this index are read-only, so ProfileRename ignores indices 0 and 1.
		/// </summary>
		public const uint ReadOnlyProfilesCount = 2;
		public const uint MaxNumberOfProfiles = 25;

		// Communication

		protected SafeFileHandleDAOExtended safeFileHandleDAO;

		/// <summary>
		/// Holds the previous status packet. ParseStatusReplyPacket compares the incoming packet
		/// with it before replacing it.
		/// </summary>
		public (WheelbaseStatusReplyPacket packet, DateTime receivedTime) latestPacket;
		public (WheelbaseCalvelin_StatusReplyPacket packet, DateTime receivedTime) latestCalvelinPacket;

		// State holders

		public WheelbaseProfileStoreHeader ProfileStoreHeader;

		/// <summary>
		/// Each of these status dictionaries is refreshed from the matching bitfield of every
		/// status packet, and the indexers below read from them.
		/// </summary>
		public readonly ConcurrentDictionary<WheelbaseSimucubeStatusBits, StatusHolderBool> statusBitsDict;
		public readonly ConcurrentDictionary<WheelbaseMotorFaultBits, StatusHolderBool> motorFaultBitsDict;
		public readonly ConcurrentDictionary<WheelbaseSMPFaults, StatusHolderBool> SMPFaultsDict;

		/// <summary>
		/// Per-effect flags decoded from the ffbEffectsInUse and ffbEffectsInActiveUse bitfields of
		/// each status packet.
		/// </summary>
		public readonly ConcurrentDictionary<FfbUsbEffect, bool> ffbEffectsInUseDict;
		public readonly ConcurrentDictionary<FfbUsbEffect, bool> ffbEffectsInActiveUseDict;
		/// <summary>
		/// Raw hardware setting words keyed by address. The same instance is given to
		/// communicationService in the constructor, and the two bit dictionaries below are decoded
		/// from its words.
		/// </summary>
		readonly ConcurrentDictionary<WheelbaseHardwareSettings, uint> _hardwareSettingsDict;
		/// <summary>
		/// Bit-level views of addr_various_settings_bits_1 and addr_reserved_ui_bits. Their
		/// indexers re-encode the whole word after each change.
		/// </summary>
		readonly ConcurrentDictionary<WheelbaseHardwareSettingsBits, StatusHolderBool> _hardwareSettingsBitsDict;
		readonly ConcurrentDictionary<WheelbaseHardwareSettingsUIBits, StatusHolderBool> _hardwareSettingsUIBitsDict;
		/// <summary>
		/// Starts empty, so the int indexer throws KeyNotFoundException for any key that has not
		/// been stored yet.
		/// </summary>
		public readonly ConcurrentDictionary<int, int> _smpResultsDict;
		/// <summary>
		/// Last system status seen. A change to it is logged as an error in ParseStatusReplyPacket.
		/// </summary>
		public WheelbaseSystemStatus systemStatus;
		public (WheelbaseHidButtonReport report, DateTime receivedTime) latestInputReport;

		public short InputActual;               // Actual angle reported by the device
		public ushort InputGamepad;             // Angle as seen by the game
		public int CurrentTorque;               // Torque at this instant

		/// <summary>
		/// Set to null in Dispose.
		/// </summary>
		public WheelbaseCommunicationService communicationService;

		// LEDs

		public abstract int LedStripCount { get; }
		public abstract int LedStripLength { get; }
		public abstract ReadOnlyDictionary<Mediators.LedRendering.WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; }

		public override Color DefaultSolidColor { get { return Color.FromArgb(255, 123, 0); } }

		// Constants

		public abstract float GetTorqueConstant();

		/// <summary>
		/// Default limits; any of them can be overridden by a subclass.
		/// </summary>
		public virtual float MaxSafeTorqueNm { get { return 8f; } }
		public virtual float MaxTorqueNm { get { return 27f; } }
		public virtual float MinTorqueNm { get { return 3f; } }
		public virtual float MaxSlewRateNmS { get { return 9500f; } }
		public virtual float MinSlewRateNmS { get { return 100f; } }

		/// <summary>
		/// SaveCommandInQueue is true from SaveSettings until the save reply arrives.
		/// SaveInProgress is true from that reply until a status packet shows the unsaved-settings
		/// bit cleared.
		/// </summary>
		public bool SaveCommandInQueue { get; private set; }
		public bool SaveInProgress { get; private set; }

		// Settings dependent on collected data above

		public int HandsOffDetectionLevel {
			get { return _handsOffDetectionLevel; }
			set {
				if (value > 3 || value < 0) {
					ErrorInformer.AddMessageWithTrace("Incorrect value for hands off detection - must be between 0 - 3", Environment.StackTrace);
				} else {
					_handsOffDetectionLevel = value;
					SendHardwareSettings();
				}
			}
		}
		int _handsOffDetectionLevel;
		const int MASK_HANDS_OFF_SENSITIVITY = 3;

		/// <summary>
		/// Each of these option setters stores its flag and resends all hardware settings, and
		/// PrepareSimucubeOptions packs the flag into addr_simucube_options during that send.
		/// </summary>
		public bool TorqueSaturationSoundEnabled {
			get { return _torqueSaturationSoundEnabled; }
			set {
				_torqueSaturationSoundEnabled = value;
				SendHardwareSettings();
			}
		}
		bool _torqueSaturationSoundEnabled;
		public bool ResonanceReductionEnabled {
			get { return _resonanceReductionEnabled; }
			set {
				_resonanceReductionEnabled = value;
				SendHardwareSettings();
			}
		}
		bool _resonanceReductionEnabled;
		public bool TrackingCenterDampingPosition {
			get { return _trackingCenterDampingPosition; }
			set {
				_trackingCenterDampingPosition = value;
				SendHardwareSettings();
			}
		}
		bool _trackingCenterDampingPosition;

		public WheelbaseLedSettings LedSetting { get; private set; }

		// Getters

		public override SafeFileHandleDAO SafeFileHandleDAO { get { return safeFileHandleDAO; } }

		public StatusHolderBool this[WheelbaseSimucubeStatusBits setting] { get { return statusBitsDict[setting]; } }
		public StatusHolderBool this[WheelbaseMotorFaultBits setting] { get { return motorFaultBitsDict[setting]; } }
		public StatusHolderBool this[WheelbaseSMPFaults setting] { get { return SMPFaultsDict[setting]; } }
		public int this[int setting] { get { return _smpResultsDict[setting]; } }

		public uint MotorFaultLocationID { get; private set; }

		/// <summary>
		/// The three bitfield addresses are refused because their words are rebuilt elsewhere:
		/// addr_simucube_options by PrepareSimucubeOptions before each send, and the other two by
		/// the bit indexers below.
		/// </summary>
		public uint this[WheelbaseHardwareSettings setting] {
			set {
				switch (setting) {
					case WheelbaseHardwareSettings.addr_simucube_options:
					case WheelbaseHardwareSettings.addr_reserved_ui_bits:
					case WheelbaseHardwareSettings.addr_various_settings_bits_1:
						ErrorInformer.AddMessageWithTrace("The given hardware setting is a bitfield, and must be set via it's own method", Environment.StackTrace);
						break;
					default:
						_hardwareSettingsDict[setting] = value;
						SendHardwareSettings();
						break;
				}
			}
			get { return _hardwareSettingsDict[setting]; }
		}

		/// <summary>
		/// Replaces one bit and re-encodes the whole bit dictionary into
		/// addr_various_settings_bits_1 before sending, so the word and the dictionary stay
		/// matched.
		/// </summary>
		public StatusHolderBool this[WheelbaseHardwareSettingsBits setting] {
			set {
				_hardwareSettingsBitsDict[setting] = value;
				_hardwareSettingsDict[WheelbaseHardwareSettings.addr_various_settings_bits_1] = DictionaryUtil.ConvertStatusHolderDictToBitfield(_hardwareSettingsBitsDict);
				SendHardwareSettings();
			}
			get { return _hardwareSettingsBitsDict[setting]; }
		}
		/// <summary>
		/// Same re-encoding as the indexer above, but into addr_reserved_ui_bits.
		/// </summary>
		public StatusHolderBool this[WheelbaseHardwareSettingsUIBits setting] {
			set {
				_hardwareSettingsUIBitsDict[setting] = value;
				_hardwareSettingsDict[WheelbaseHardwareSettings.addr_reserved_ui_bits] = DictionaryUtil.ConvertStatusHolderDictToBitfield(_hardwareSettingsUIBitsDict);
				SendHardwareSettings();
			}
			get { return _hardwareSettingsUIBitsDict[setting]; }
		}

		/// <summary>
		/// Updated from activeProfileIndex of each status packet.
		/// </summary>
		public int CurrentProfile { get; private set; }

		public bool HighTorqueModeOn { get; private set; }

		public event EventHandler<int> ProfileChangedEvent;
		public event EventHandler<bool> HighTorqueModeChangedEvent;

		/// <summary>
		/// Filled by the profile requests in Initialize. A list index is the profile slot passed to
		/// SendProfileWithAction.
		/// </summary>
		List<WheelbaseProfile> profiles = new List<WheelbaseProfile>();
		public List<WheelbaseProfile> Profiles { get { return profiles; } }

		public ushort DefaultProfileIndex { get; private set; }

		// Constructors

		public RenroTorWheelbase(
			string USBPath,
			SafeFileHandle writeHandle,
			SafeFileHandle readHandle,
			uint bufferSize = BufferSize,
			Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null
		) : base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles) {
			connected = true;

			safeFileHandleDAO = new SafeFileHandleDAOExtended(USBPath, writeHandle, readHandle,
				(uint)EnumUtil.EnumToInt(WheelbaseReportIDs.joystick), this, bufferSize, 1, false);

			statusBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseSimucubeStatusBits, StatusHolderBool>, WheelbaseSimucubeStatusBits, StatusHolderBool>();
			motorFaultBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseMotorFaultBits, StatusHolderBool>, WheelbaseMotorFaultBits, StatusHolderBool>();
			SMPFaultsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseSMPFaults, StatusHolderBool>, WheelbaseSMPFaults, StatusHolderBool>();

			_hardwareSettingsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseHardwareSettings, uint>, WheelbaseHardwareSettings, uint>();
			_hardwareSettingsBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseHardwareSettingsBits, StatusHolderBool>, WheelbaseHardwareSettingsBits, StatusHolderBool>();
			_hardwareSettingsUIBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseHardwareSettingsUIBits, StatusHolderBool>, WheelbaseHardwareSettingsUIBits, StatusHolderBool>();

			_smpResultsDict = new ConcurrentDictionary<int, int>();

			ffbEffectsInUseDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<FfbUsbEffect, bool>, FfbUsbEffect, bool>();
			ffbEffectsInActiveUseDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<FfbUsbEffect, bool>, FfbUsbEffect, bool>();

			// The service receives the same _hardwareSettingsDict instance that this class edits.
			communicationService = new WheelbaseCommunicationService(safeFileHandleDAO, this, _hardwareSettingsDict);

			// Seeds latestInputReport so it holds a value before the first HID read.
			latestInputReport = (new WheelbaseHidButtonReport(){X = 32768}, DateTime.Now);

			// Add useful leds
			Leds = new List<SimDeviceLed>(LedStripCount * LedStripLength);
			// Creates one LED per strip position, with strips laid out one after another. For
			// example, with 2 strips of 10, strip 1 index 0 is entry 10 of Leds.
			for (int strip = 0; strip < LedStripCount; strip++) {
				for (int index = 0; index < LedStripLength; index++) {
					WheelbaseLed led = new WheelbaseLed(index, strip, LedStripLength);
					Leds.Add(led);
				}
			}
		}

		public bool HasLEDs() { return LedStripCount > 0; }

		// Setting up

		public override void Initialize() {
			// Cleared at the end of the background task, only on the success path.
			initializingCurrently = true;
			Task.Run((() => {
				try {
					// Avoid device interference while updating
					while (SoftwareUpdateService.IsUpdatingFirmware || !ServicesAndManagers.SoftwareUpdateManager.SoftwareUpdateServiceInitialized) {
						// Polls every 5 ms, with no timeout, until no firmware update is running
						// and the update service has initialized.
						Thread.Sleep(5);
					}

					// Collect initial data
					communicationService.RequestStatusUpdateWithAction(5, false, 100);

					communicationService.RequestCalvelinStatusUpdateWithAction(5);

					// Drains the queue so the status and identity replies are handled before
					// FirmwareVersion is tested.
					safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

					// A device that produced no firmware version is discarded and is not
					// initialized further.
					if (FirmwareVersion == null) {
						ErrorInformer.AddErrorWithTrace(GetDeviceName() + " firmware version was null - disposing");
						DiscardDeviceInstance();
						return;
					}

					ErrorInformer.AddMessage("Initializing " + GetDeviceName() + " | FW version " + FirmwareVersion?.PresentableString + " | Serial Num " + SerialNumber);

					// Unsupported firmware only logs an error; initialization continues.
					if (FirmwareVersion?.UpdateState == UpdateState.UnsupportedTooOld || FirmwareVersion?.UpdateState == UpdateState.UnsupportedTooNew) {
						ErrorInformer.AddErrorMessage("Wheelbase Firmware unsupported - data may be incorrect");
					}

					communicationService.GetProfileStoreHeaderWithAction(5);

					// The profile count comes from the status packet gathered above. The list is
					// cleared first so a repeated Initialize, as ResetSettings triggers, starts
					// from an empty list.
					if (latestPacket.packet.numberofprofiles > 0) {
						Profiles.Clear();
						communicationService.GetAllProfilesWithAction();
					}

					communicationService.GetHardwareSettingsWithAction();
					communicationService.ReadHidInputWithAction();

					communicationService.GetAllLedsWithAction();

					// The second drain waits for every profile, setting, input and LED reply
					// before the update check and the move to connected.
					safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();
					AwaitingFirmwareDataAfterUpdate = ServicesAndManagers.SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this, true);

					Initialized = true;
					initializingCurrently = false;

					ErrorInformer.AddMessage("Done Initializing wheelbase");
					GlobalDeviceManager.MoveFromInitializingToConnected(this);
				} catch (Exception e) {
					// Any failure in the sequence discards the device instance.
					ErrorInformer.AddException(e);
					DiscardDeviceInstance();
				}
			}));
		}

		// Saving

		public void SaveSettings(bool ignoreUnsavedSettingsFlag = false) {
			// Operator precedence reads this as (!unsaved && !ignore) || SaveCommandInQueue. It
			// returns when nothing is unsaved and the caller did not force a save, or when a save
			// is already queued.
			if (!this[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status && !ignoreUnsavedSettingsFlag || SaveCommandInQueue) { return; }

			SaveCommandInQueue = true;

			// Slots below defaultProfilesCount from the last status packet are never sent. The
			// flags are cleared before queuing, which is why PrepareForDispose re-marks profiles
			// Dirty when it drops the queue.
			for (int i = latestPacket.packet.defaultProfilesCount; i < Profiles.Count; i++) {
				WheelbaseProfile profile = Profiles[i];
				if (profile.Dirty || profile.hasNewGuid) {
					profile.Dirty = false;
					profile.hasNewGuid = false;
					communicationService.SendProfileWithAction(i, false);
				}
			}

			// On a successful reply with the unsaved bit still set, the DAO is given
			// SendStatusRequestWhileSaving to run. ParseStatusReplyPacket removes it once a packet
			// shows the bit clear.
			communicationService.RequestSettingsSaveWithAction((success) => {
				SaveCommandInQueue = false;
				if (success && this[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status) {
					SaveInProgress = true;
					safeFileHandleDAO.SetExecuteSpecifiedAction(SendStatusRequestWhileSaving);
				}
			});
		}

		/// <summary>
		/// Synchronous status request run by the DAO while a save is in progress. Its replies are
		/// what let ParseStatusReplyPacket end the save.
		/// </summary>
		void SendStatusRequestWhileSaving() { communicationService.RequestStatusUpdateSynchronously(0, 2000); }

		// Data manipulation methods

		public void ResetSettings() {
			// The status request and the dummy command are queued behind the reload, so the
			// FlashReload event and a full Initialize follow it.
			communicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.reload_from_flash, 0, 0, 0);

			communicationService.RequestStatusUpdateWithAction(0, false, 100);

			communicationService.AddDummyCommandToQueue(() => {
				OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.FlashReload, 0));
				Initialize();
			});
		}

		public void SetLedSetting(WheelbaseLedSettings setting, bool noDeviceUpdate = false) {
			// An unchanged setting returns early, so nothing is resent. With noDeviceUpdate set,
			// the value is stored without queuing a colour update.
			if (setting == LedSetting) { return; }
			LedSetting = setting;

			if (!noDeviceUpdate) {
				communicationService.SetLedColorWithAction(ConverterUtil.ConvertSystemColorToUnityColor(RGB), true);
			}
		}

		public bool SetProfileSetting(int profileIndex, WheelbaseProfileSettings setting, int value) {
			// Each profile editor changes the local copy and queues the whole profile at that
			// index. False is returned for an index past the end of the list.
			if (profileIndex >= Profiles.Count) { return false; }
			Profiles[profileIndex].SetSetting(setting, value);
			communicationService.SendProfileWithAction(profileIndex, false);
			return true;
		}

		public bool SetProfileSimpleState(int profileIndex, bool state) {
			if (profileIndex >= Profiles.Count) { return false; }
			Profiles[profileIndex].IsSimple = state;
			communicationService.SendProfileWithAction(profileIndex, false);
			return true;
		}

		public void SetProfileSimpleUISetting(int profileIndex, WheelbaseProfile.SimpleUISetting settingToChange, int value) {
			if (profileIndex >= Profiles.Count) { return; }
			Profiles[profileIndex].SetSimpleUISetting(settingToChange, value);
			communicationService.SendProfileWithAction(profileIndex, false);
		}

		public int GetProfileSetting(int profileIndex, WheelbaseProfileSettings setting) {
			// Returns int.MinValue as a sentinel for negative or out-of-range indices; only the
			// negative case is logged.
			if (profileIndex < 0) {
				ErrorInformer.AddMessageWithTrace("Wheelbase profile less than 0. This is not allowed", Environment.StackTrace);
				return int.MinValue;
			}
			return (profileIndex < Profiles.Count) ? Profiles[profileIndex].Settings[setting] : int.MinValue;
		}

		private void PrepareSimucubeOptions() {
			// Packs the option word: the hands-off level goes in the low two bits, then one flag
			// bit per option. Level 3 with all flags off gives 3, and the mask keeps the level out
			// of the flag bits.
			uint options = 0;
			options |= (uint) (HandsOffDetectionLevel & MASK_HANDS_OFF_SENSITIVITY);
			options = ConverterUtil.SetBitInFieldFromEnum(_torqueSaturationSoundEnabled, WheelbaseSimucubeOptionFlags.torqueSaturationFlag, options);
			options = ConverterUtil.SetBitInFieldFromEnum(_resonanceReductionEnabled, WheelbaseSimucubeOptionFlags.resonanceReductionFlag, options);
			options = ConverterUtil.SetBitInFieldFromEnum(_trackingCenterDampingPosition, WheelbaseSimucubeOptionFlags.trackingCenterDampingPosition, options);
			_hardwareSettingsDict[WheelbaseHardwareSettings.addr_simucube_options] = options;
		}
		/// <summary>
		/// Every hardware-setting change passes through here, so addr_simucube_options is rebuilt
		/// from the fields before all settings are sent.
		/// </summary>
		private void SendHardwareSettings() {
			PrepareSimucubeOptions();
			communicationService.SendAllHardwareSettingsWithAction();
		}

		public void ProfileRename(int index, string name) {
			// Read-only slots and indices past the list are ignored. For example, index 1 is
			// skipped, while index 2 is renamed and sent.
			if (index < ReadOnlyProfilesCount || index >= Profiles.Count) { return; }
			Profiles[index].Name = name;
			communicationService.SendProfileWithAction(index, false);
		}

		// Status handling

		public void ParseStatusReplyPacket((WheelbaseStatusReplyPacket packet, DateTime receivedTime) packetAndTime) {
			WheelbaseStatusReplyPacket packet = packetAndTime.packet;

			// State holders
			DictionaryUtil.SetStatusHoldersForDict(statusBitsDict, packet.simucubeStatusBits);
			// The status dictionaries are refreshed first, so the logging below and the
			// high-torque and saving checks read this packet's bits.
			DictionaryUtil.SetStatusHoldersForDict(motorFaultBitsDict, packet.motorfaults);
			DictionaryUtil.SetStatusHoldersForDict(SMPFaultsDict, packet.driveStatus);

			DictionaryUtil.ConvertBitfieldToBooleansForDict(ffbEffectsInUseDict, packet.ffbEffectsInUse);
			DictionaryUtil.ConvertBitfieldToBooleansForDict(ffbEffectsInActiveUseDict, packet.ffbEffectsInActiveUse);

			// Errors
			WheelbaseSystemStatus systemStatusNow = (WheelbaseSystemStatus) packet.SimuCubeStatus;

			// Set by any change below, so a single end-of-parsing marker closes the logged group.
			bool anyErrorStateChanged = false;

			// Motor faults first since these might become critical
			if (packet.motorfaults != 0 && packet.motorfaults != latestPacket.packet.motorfaults) {
				// A nonzero fault word is logged only when it differs from the previous packet, so
				// an unchanged fault is not re-logged on each packet. A transition to zero logs a
				// clear.
				LogStatusHolderBoolDictState(motorFaultBitsDict, "Motor faults detected on Wheelbase: ");
				anyErrorStateChanged = true;
			}
			if (packet.motorfaults == 0 && latestPacket.packet.motorfaults != 0) {
				ErrorInformer.AddMessage("Motor faults cleared");
				anyErrorStateChanged = true;
			}

			// The location is compared with MotorFaultLocationID, which is updated from every
			// packet further down.
			if (packet.motorFaultLocationID != 0 && MotorFaultLocationID != packet.motorFaultLocationID) {
				ErrorInformer.AddErrorMessage($"Motor fault location change detected on Wheelbase: {packet.motorFaultLocationID}");
				anyErrorStateChanged = true;
			}
			if (packet.motorFaultLocationID == 0 && latestPacket.packet.motorFaultLocationID != 0) {
				ErrorInformer.AddMessage("Motor fault location cleared");
				anyErrorStateChanged = true;
			}

			// SMP faults
			if (packet.driveStatus != 0 && packet.driveStatus != latestPacket.packet.driveStatus) {
				// Same change-or-clear pattern as the motor faults, applied to the drive status
				// word.
				LogStatusHolderBoolDictState(SMPFaultsDict, "SMP status changed on Wheelbase: ");
				anyErrorStateChanged = true;
			}
			if (packet.driveStatus == 0 && latestPacket.packet.driveStatus != 0) {
				ErrorInformer.AddMessage("SMP faults cleared");
				anyErrorStateChanged = true;
			}

			//Genral status bits
			if (packet.simucubeStatusBits != 0 && packet.simucubeStatusBits != latestPacket.packet.simucubeStatusBits) {
				LogStatusHolderBoolDictState(statusBitsDict, "Status bits detected on Wheelbase: ");
				anyErrorStateChanged = true;
			}
			if (packet.simucubeStatusBits == 0 && latestPacket.packet.simucubeStatusBits != 0) {
				ErrorInformer.AddMessage("Status bits cleared");
				anyErrorStateChanged = true;
			}
			// Compared with the stored field before it is overwritten below.
			if (systemStatus != systemStatusNow) {
				ErrorInformer.AddErrorMessage("Wheelbase status changed: " + systemStatusNow.ToString());
				anyErrorStateChanged = true;
			}
			if (anyErrorStateChanged) {
				ErrorInformer.AddMessage("-------- End of Error parsing for status packet --------");
			}

			// Stored only after the comparisons above have used the previous values.
			MotorFaultLocationID = packet.motorFaultLocationID;

			systemStatus = systemStatusNow;

			// Engine
			InputActual = packet.actualAngle;
			InputGamepad = packet.gamepadAngle;
			CurrentTorque = packet.torqueActual;

			// Profiles
			if (packet.activeProfileIndex != CurrentProfile) {
				// The event fires only when the active profile index changes.
				CurrentProfile = packet.activeProfileIndex;
				OnProfileChangedEvent(CurrentProfile);
			}

			DefaultProfileIndex = packet.defaultProfileIndex;

			// High Torque Mode
			if (statusBitsDict[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status != HighTorqueModeOn) {
				// HighTorqueModeOn mirrors HIGH_TORQUE_MODE_BIT, and its event fires only when the
				// bit flips.
				HighTorqueModeOn = statusBitsDict[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status;
				OnHighTorqueModeChangedEvent(HighTorqueModeOn);
			}

			// Check if saving is done
			if (!statusBitsDict[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status && SaveInProgress) {
				// Ends the save started in SaveSettings: once the unsaved bit clears, the extra
				// status requests are removed from the DAO.
				SaveInProgress = false;
				safeFileHandleDAO.UnsetExecuteSpecifiedAction();
			}

			// Replaced last, since every comparison above needs the previous packet.
			latestPacket = packetAndTime;
		}

		public void ParseHardwareSettingsBitfields() {
			// Decodes the raw words in _hardwareSettingsDict into the bit dictionaries and option
			// fields. Any failure is only logged.
			try {
				DictionaryUtil.SetStatusHoldersForDict(_hardwareSettingsBitsDict, _hardwareSettingsDict[WheelbaseHardwareSettings.addr_various_settings_bits_1]);
				DictionaryUtil.SetStatusHoldersForDict(_hardwareSettingsUIBitsDict, _hardwareSettingsDict[WheelbaseHardwareSettings.addr_reserved_ui_bits]);

				ParseSimucubeOptions(_hardwareSettingsDict[WheelbaseHardwareSettings.addr_simucube_options]);
			} catch (Exception e) {
				ErrorInformer.AddMessageWithTrace("Failed to parse hardware settings", e.StackTrace);
			}
		}

		private void ParseSimucubeOptions(uint bitfieldFromDict) {
			// Writes the backing fields, not the properties, so decoding does not trigger
			// SendHardwareSettings and send the values straight back. For example, word 3 with no
			// flag bits gives level 3 and all options false.
			_handsOffDetectionLevel = (int)bitfieldFromDict & MASK_HANDS_OFF_SENSITIVITY;
			_torqueSaturationSoundEnabled = ConverterUtil.BitShiftAndConvertToBool(bitfieldFromDict, WheelbaseSimucubeOptionFlags.torqueSaturationFlag);
			_resonanceReductionEnabled = ConverterUtil.BitShiftAndConvertToBool(bitfieldFromDict, WheelbaseSimucubeOptionFlags.resonanceReductionFlag);
			_trackingCenterDampingPosition = ConverterUtil.BitShiftAndConvertToBool(bitfieldFromDict, WheelbaseSimucubeOptionFlags.trackingCenterDampingPosition);
		}

		private void LogStatusHolderBoolDictState<T>(IDictionary<T, StatusHolderBool> dict, string prefix, params T[] keysToIgnore) where T : Enum {
			// Builds one error line from the keys whose holder is set, joined by " | ". For
			// example, active bits A and B with prefix P give "P A | B".
			StringBuilder builder = new StringBuilder();
			builder.Append(prefix);
			KeyValuePair<T, StatusHolderBool>[] activeEntries = dict.Where(x => x.Value.Status).ToArray();
			for (int i = 0; i < activeEntries.Length; i++) {
				KeyValuePair<T, StatusHolderBool> entry = activeEntries[i];
				if (keysToIgnore.Contains(entry.Key)) { continue; }
				builder.Append(entry.Key);
				if (i < activeEntries.Length - 1) {
					builder.Append(" | ");
				}
			}

			ErrorInformer.AddErrorMessage(builder.ToString());
		}
		/// <summary>Takes the firmware version and serial number from the identity reply.</summary>
		public void ParseCalvelinStatusReplyPacket(WheelbaseCalvelin_StatusReplyPacket packet) {
			latestCalvelinPacket = (packet, DateTime.Now);
			FirmwareVersion = new VersionBasedFirmwareVersion(new Version(packet.firmwareMajor, packet.firmwareMinor, packet.firmwarePatch));
			// Serial bytes are read as ASCII, with trailing NUL padding removed.
			SetSerialNumber(Encoding.ASCII.GetString(packet.serialNumber).TrimEnd('\0'));
			// Re-evaluates the update state against the new version.
			CheckFirmwareVersionState();
		}

		public override void CheckFirmwareVersionState() {
			// Exact type check: only a VersionBasedFirmwareVersion is compared online; any other
			// kind returns unchanged.
			if (FirmwareVersion.GetType() != typeof(VersionBasedFirmwareVersion)) { return; }

			UpdateState previousState = FirmwareVersion.UpdateState;
			SoftwareUpdateService.CheckFirmwareVersionVsOnline(
				GetDeviceIdentifier().DeviceType, (FirmwareVersion as VersionBasedFirmwareVersion));
			// The event fires only when the online check changed the state.
			if (previousState != FirmwareVersion.UpdateState) {
				OnFirmwareUpdateStateChanged(new global::Race_Hub_Scripts.Events.DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
			}
		}

		// Disposal

		public override void EnterBootloaderMode() {
			communicationService.EnterBootloaderDirectly();
		}

		protected override void Dispose(bool disposing) {
			// Clears the service and the event handlers before base disposal, so this instance no
			// longer holds or invokes subscribers.
			if (!disposed) {
				if (disposing) {
					disposeRunning = true;
					connected = false;

					communicationService = null;

					// Unsubscribe events
					ProfileChangedEvent = null;
					HighTorqueModeChangedEvent = null;

					base.Dispose(true);
				}
			}
		}

		public override void PrepareForDispose() {
			Task.Run((() => {
				// If a save is pending behind more than 5 queued commands, the queue is dropped
				// and the save is issued again so it is not lost. The dropped queue held the
				// profile sends whose Dirty flags were already cleared, so every profile is flagged
				// again for the new save to send. Without a pending save, queued commands are
				// simply discarded.
				if (SaveCommandInQueue && safeFileHandleDAO.queue.Count > 5) {
					safeFileHandleDAO.queue.Clear();
					Profiles.ForEach(profile => profile.Dirty = true);
					SaveCommandInQueue = false;
					SaveSettings();
				} else if (!SaveCommandInQueue) {
					safeFileHandleDAO.queue.Clear();
				}

				// Every branch then drains the remaining commands before ReadyToDispose is set.
				// When a save is queued behind 5 or fewer commands, the queue is kept as it is.
				safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();
				ReadyToDispose = true;
			}));
		}

		// Events

		public virtual void OnProfileChangedEvent(int e)               { ProfileChangedEvent?.Invoke(this, e); }
		/// <summary>
		/// The null-conditional invoke makes raising an event with no subscribers a no-op.
		/// </summary>
		public virtual void OnHighTorqueModeChangedEvent(bool state)   { HighTorqueModeChangedEvent?.Invoke(this, state); }
	}
}
