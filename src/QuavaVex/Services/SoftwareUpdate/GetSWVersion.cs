using ServicesAndManagers;

namespace QuavaVex.Services.SoftwareUpdate
{
    /// <summary>The build's version type, set in the scene.</summary>
    public class GetSWVersion : SingletonMonoBehaviour<GetSWVersion>
    {
        public SWVersionType versionType = SWVersionType.RELEASE;
    }
}
