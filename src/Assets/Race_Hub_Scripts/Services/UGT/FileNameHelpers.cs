namespace Assets.Race_Hub_Scripts.Services.UGT
{
    /// <summary>Started by the service start-up with the other static services; it holds nothing yet.</summary>
    public static class FileNameHelpers
    {
    }
}
