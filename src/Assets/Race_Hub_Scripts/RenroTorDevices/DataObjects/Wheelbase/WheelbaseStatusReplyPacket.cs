/*
 * Maps the status reply byte for byte with Pack = 1, so each multi-byte field starts right after
 * the previous one, unaligned.
 */
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>The wheelbase's status: profiles, status and fault bits, effects in use, angle and torque.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseStatusReplyPacket
    {
        public byte reportID;
        public byte command;
        public byte SimuCubeStatus;
        /// <summary>
        /// With no padding this ushort sits at bytes 3–4, so the order and width of every field
        /// must match the device's reply exactly.
        /// </summary>
        public ushort numberofprofiles;
        public byte defaultProfilesCount;
        public ushort defaultProfileIndex;
        public byte activeProfileIndex;
        public uint simucubeStatusBits;
        public uint motorfaults;
        public uint driveStatus;
        /// <summary>
        /// Read with the FfbUsbEffect bit indexes.
        /// </summary>
        public uint ffbEffectsInUse;
        public uint ffbEffectsInActiveUse;
        public uint motorFaultLocationID;
        public short actualAngle;
        public ushort gamepadAngle;
        /// <summary>
        /// The last field ends at byte 38, which gives a 39-byte layout.
        /// </summary>
        public short torqueActual;
    }
}
