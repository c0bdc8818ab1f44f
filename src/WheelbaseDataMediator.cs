using System.Linq;
using Assets.Race_Hub_Scripts.RenroTorDevices;
using Mediators.LedRendering;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Manager;
using ServicesAndManagers;

/// <summary>
/// Keeps the current wheelbase: the first connected one. It hands a new wheelbase to the input
/// read-out and the LED mediator, tells the mediators' listeners, and asks the wheelbase for its
/// status and input every frame (only the latest request of each waits).
/// </summary>
public class WheelbaseDataMediator : SingletonMonoBehaviour<WheelbaseDataMediator>
{
    private static RenroTorWheelbase _currentWheelbase;
    private volatile bool _devicesChanged = true;

    public static RenroTorWheelbase GetCurrentRenroTorWheelbase()
    {
        return _currentWheelbase;
    }

    private void OnEnable()
    {
        GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
    }

    private void OnDisable()
    {
        GlobalDeviceManager.DeviceChangedEvent -= OnDeviceChangedEvent;
    }

    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
    {
        if (e.deviceIdentifier.DeviceType == SimDeviceType.Wheelbase)
        {
            _devicesChanged = true;
        }
    }

    private void Update()
    {
        if (_devicesChanged)
        {
            _devicesChanged = false;
            SelectWheelbase(GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().FirstOrDefault());
        }

        _currentWheelbase?.communicationService?.RequestStatusUpdateWithAction(0, true);
        _currentWheelbase?.communicationService?.ReadHidInputWithAction(true);
    }

    private static void SelectWheelbase(RenroTorWheelbase wheelbase)
    {
        if (wheelbase == _currentWheelbase)
        {
            return;
        }

        if (_currentWheelbase != null)
        {
            GlobalDeviceManager.OnMediatorDeviceChangedEvent(_currentWheelbase, DeviceChangedEventType.Removed);
        }
        _currentWheelbase = wheelbase;
        DeviceInputService.SetWheelbase(wheelbase);
        if (wheelbase != null)
        {
            LedMediatorWheelbase.SetUpForNewWheelbase(wheelbase);
            GlobalDeviceManager.OnMediatorDeviceChangedEvent(wheelbase, DeviceChangedEventType.Added);
        }
    }
}
