/*
 * Array helpers: SubArray copies a slice into a new array and throws if index plus length runs
 * past the source; BitfieldToBooleans spreads a uint over 32 flags, bit 0 first.
 */
using System;

namespace QuavaVex.Utils
{
    public static class ArrayUtil
    {
        public static T[] SubArray<T>(this T[] array, int index, int length)
        {
            var result = new T[length];
            Array.Copy(array, index, result, 0, length);
            return result;
        }

        /// <summary>The 32 bits of the field, least significant first.</summary>
        public static bool[] BitfieldToBooleans(this uint bitfield)
        {
            var bits = new bool[32];
            for (int i = 0; i < bits.Length; i++)
            {
                bits[i] = (bitfield & (1u << i)) != 0;
            }
            return bits;
        }
    }
}
