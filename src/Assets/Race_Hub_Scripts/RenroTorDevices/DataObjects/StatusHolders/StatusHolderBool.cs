namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.StatusHolders
{
    /// <summary>One status bit, shared by reference with whoever shows it.</summary>
    public class StatusHolderBool
    {
        public bool Status { get; set; }
    }
}
