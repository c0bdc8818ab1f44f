using Assets.Race_Hub_Scripts.Services.SimData;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The rev-light preset for sims that do not give their own shift lights.
    /// </summary>
    public static class ShiftLightPresetService
    {
        private static readonly ShiftLightPreset DefaultPreset = new ShiftLightPreset(60, 92, 96);

        public static ShiftLightPreset GetLinearPreset(Sim_ID sim)
        {
            return DefaultPreset;
        }
    }
}
