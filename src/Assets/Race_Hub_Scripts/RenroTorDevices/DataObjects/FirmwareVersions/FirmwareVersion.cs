using QuavaVex.Services.SoftwareUpdate;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions
{
    /// <summary>
    /// What every firmware version keeps: its update state and whether it can be updated.
    /// </summary>
    public abstract class FirmwareVersion : IFirmwareVersion
    {
        public abstract string PresentableString { get; }
        public UpdateState UpdateState { get; private set; }
        public bool Updateable { get; set; }

        public void SetUpdateState(UpdateState updateState)
        {
            UpdateState = updateState;
        }

        public override string ToString()
        {
            return PresentableString;
        }
    }
}
