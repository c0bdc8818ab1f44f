using QuavaVex.Services.SoftwareUpdate;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions
{
    /// <summary>
    /// A device's firmware version as shown to the user, with its update state.
    /// </summary>
    public interface IFirmwareVersion
    {
        string PresentableString { get; }
        UpdateState UpdateState { get; }
        bool Updateable { get; set; }
        void SetUpdateState(UpdateState updateState);
    }
}
