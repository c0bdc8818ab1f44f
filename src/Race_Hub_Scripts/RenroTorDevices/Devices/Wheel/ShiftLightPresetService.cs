using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The rev-light presets for sims that do not give their own shift lights.
    /// </summary>
    public static class ShiftLightPresetService
    {
        private static readonly ShiftLightPreset DefaultPreset = new ShiftLightPreset(60, 92, 96);

        private static readonly Dictionary<Sim_ID, ShiftLightPreset> LinearPresets = new Dictionary<Sim_ID, ShiftLightPreset>
        {
            { Sim_ID.IRacing, new ShiftLightPreset(70, 94, 97) },
            { Sim_ID.F1, new ShiftLightPreset(75, 95, 98) }
        };

        public static ShiftLightPreset GetLinearPreset(Sim_ID sim)
        {
            return LinearPresets.TryGetValue(sim, out ShiftLightPreset preset) ? preset : DefaultPreset;
        }
    }
}
