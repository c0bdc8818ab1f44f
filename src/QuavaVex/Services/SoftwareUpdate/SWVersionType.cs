namespace QuavaVex.Services.SoftwareUpdate
{
    /// <summary>Which kind of build this is; release builds check the release update files.</summary>
    public enum SWVersionType
    {
        RELEASE,
        RELEASECANDIDATE,
        DEVELOPMENT
    }
}
