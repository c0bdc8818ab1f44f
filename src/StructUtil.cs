using System;
using System.Runtime.InteropServices;

/// <summary>
/// Turns packet structs into bytes and back, in their marshalled (little-endian) layout.
/// </summary>
public static class StructUtil
{
    public static byte[] Serialize<T>(T value) where T : struct
    {
        return Serialize(value, (uint)Marshal.SizeOf(typeof(T)));
    }

    /// <summary>The struct's bytes at the start of a zeroed packet of the given size.</summary>
    public static byte[] Serialize<T>(T value, uint size) where T : struct
    {
        var bytes = new byte[Math.Max(size, Marshal.SizeOf(typeof(T)))];
        GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        try
        {
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
        }
        finally
        {
            handle.Free();
        }
        return bytes;
    }

    /// <summary>
    /// Reads the struct from the bytes at the offset. The default offset 1 skips the result code
    /// that begins every received buffer.
    /// </summary>
    public static T Deserialize<T>(byte[] data, int offset = 1) where T : struct
    {
        var bytes = new byte[Marshal.SizeOf(typeof(T))];
        Array.Copy(data, offset, bytes, 0, Math.Min(bytes.Length, data.Length - offset));
        GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        try
        {
            return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
        }
        finally
        {
            handle.Free();
        }
    }
}
