using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions;
using Microsoft.Win32.SafeHandles;
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;

namespace QuavaVex.RenroTorDevices.Devices
{
    /// <summary>
    /// The base of every connected device: its HID handles, state flags, identity, firmware,
    /// serial, LEDs and events. The device manager creates a device and calls Initialize; the quit
    /// sequence calls PrepareForDispose and then Dispose.
    /// </summary>
    public abstract class RenroTorDevice : IDisposable
    {
        private const int PrepareForDisposeTimeoutMs = 2000;

        private readonly string _usbPath;
        private readonly SafeFileHandle _writeHandle;
        private readonly SafeFileHandle _readHandle;
        protected readonly Dictionary<int, SafeFileHandle> GamepadCollectionHandles;

        public volatile bool connected;
        public volatile bool disposed;
        public volatile bool disposeRunning;
        protected volatile bool initializingCurrently;

        public event EventHandler<DevicePropertyEventArgs> PropertyChangedEvent;
        public event EventHandler<DeviceFirmwareUpdateStateChangedArgs> FirmwareUpdateStateChangedEvent;

        protected RenroTorDevice(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles)
        {
            _usbPath = USBPath;
            _writeHandle = writeHandle;
            _readHandle = readHandle;
            GamepadCollectionHandles = gamepadSafeFileHandles ?? new Dictionary<int, SafeFileHandle>();
        }

        /// <summary>The type of a device that names none of its own.</summary>
        public static SimDeviceType SimDeviceType => SimDeviceType.Unknown;

        private bool _readyToDispose;
        private DateTime? _disposeGiveUpTime;

        /// <summary>
        /// Once PrepareForDispose ran: true while the queue is empty (a command queued later makes it
        /// false again until it has run), or after the timeout.
        /// </summary>
        public bool ReadyToDispose
        {
            get => _readyToDispose || _disposeGiveUpTime != null &&
                (!connected || SafeFileHandleDAO.IsQueueEmptyAndTasksDone() || DateTime.Now >= _disposeGiveUpTime);
            protected set => _readyToDispose = value;
        }
        public bool Initialized { get; protected set; }
        public bool AwaitingFirmwareDataAfterUpdate { get; set; }
        public System.Drawing.Color RGB { get; set; }
        public List<SimDeviceLed> Leds { get; protected set; } = new List<SimDeviceLed>();
        public string SerialNumber { get; private set; }
        public IFirmwareVersion FirmwareVersion { get; protected set; }
        public IFirmwareVersion BootloaderVersion { get; protected set; }

        public abstract System.Drawing.Color DefaultSolidColor { get; }
        public abstract SafeFileHandleDAO SafeFileHandleDAO { get; }
        public abstract void Initialize();
        public abstract void CheckFirmwareVersionState();
        public abstract void EnterBootloaderMode();
        public abstract string GetDeviceName();
        public abstract string GetDeviceUiName();
        public abstract RenroTorDeviceIdentifier GetDeviceIdentifier();

        public virtual string GetFirmwareString()
        {
            return FirmwareVersion?.PresentableString;
        }

        public virtual SimDeviceType GetSupportedDeviceType()
        {
            return GetDeviceIdentifier().DeviceType;
        }

        /// <summary>The same number for as long as the device stays plugged into the same port.</summary>
        public int GetDeviceHashId()
        {
            return _usbPath.GetHashCode();
        }

        public string GetDeviceUSBPath()
        {
            return _usbPath;
        }

        public void SetSerialNumber(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public void ParseFirmwareVersionStruct(USB_FIRMWARE_VERSION_RESP firmwareVersion)
        {
            FirmwareVersion = new VersionBasedFirmwareVersion(new Version(firmwareVersion.FirmwareMajor, firmwareVersion.FirmwareMinor, firmwareVersion.FirmwarePatch));
            BootloaderVersion = new VersionBasedFirmwareVersion(new Version(firmwareVersion.BootloaderMajor, firmwareVersion.BootloaderMinor, firmwareVersion.BootloaderPatch));
        }

        /// <summary>Firmware that reports its build time, as "yyyy-MM-dd HH:mm:ss".</summary>
        public void ParseDateBasedFirmwareVersion(string buildTime)
        {
            if (DateTime.TryParseExact(buildTime.TrimEnd('\0'), DateBasedFirmwareVersion.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                FirmwareVersion = new DateBasedFirmwareVersion(date);
                return;
            }
            ErrorInformer.AddErrorMessage($"{GetDeviceName()} reported an unreadable firmware build time: {buildTime}");
        }

        public void OnPropertyChangedEvent(DevicePropertyEventArgs eventArgs)
        {
            PropertyChangedEvent?.Invoke(this, eventArgs);
        }

        protected virtual void OnFirmwareUpdateStateChanged(DeviceFirmwareUpdateStateChangedArgs eventArgs)
        {
            FirmwareUpdateStateChangedEvent?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Lets queued commands reach the device before disposal: from now on ReadyToDispose follows
        /// the queue, until a timeout.
        /// </summary>
        public virtual void PrepareForDispose()
        {
            _disposeGiveUpTime = DateTime.Now.AddMilliseconds(PrepareForDisposeTimeoutMs);
        }

        /// <summary>Drops a device that failed or vanished: it is disposed and leaves the device lists.</summary>
        public void DiscardDeviceInstance()
        {
            connected = false;
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disconnects, disposes the DAO, closes the handles and leaves the device manager's lists.
        /// disposeRunning is false again when this ends.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            disposeRunning = true;
            connected = false;
            try
            {
                SafeFileHandleDAO?.Dispose();
                _writeHandle?.Dispose();
                _readHandle?.Dispose();
                foreach (SafeFileHandle handle in GamepadCollectionHandles.Values)
                {
                    handle?.Dispose();
                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }

            GlobalDeviceManager.RemoveDevice(this);
            disposed = true;
            disposeRunning = false;
        }
    }
}
