// Stand-in for the Unity engine: Color, RGBA floats in 0..1.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0, 0, 0, 1);
        public static Color clear => new Color(0, 0, 0, 0);

        /// <summary>Hue, saturation and value in 0..1, by Unity's formula.</summary>
        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r)
            {
                RGBToHSVHelper(4f, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
            }
            else if (rgbColor.g > rgbColor.r)
            {
                RGBToHSVHelper(2f, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
            }
            else
            {
                RGBToHSVHelper(0f, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
            }
        }

        private static void RGBToHSVHelper(float offset, float dominantColor, float colorOne, float colorTwo, out float H, out float S, out float V)
        {
            V = dominantColor;
            if (V == 0)
            {
                S = 0;
                H = 0;
                return;
            }
            float small = colorOne > colorTwo ? colorTwo : colorOne;
            float diff = V - small;
            if (diff != 0)
            {
                S = diff / V;
                H = offset + (colorOne - colorTwo) / diff;
            }
            else
            {
                S = 0;
                H = offset + (colorOne - colorTwo);
            }
            H /= 6;
            if (H < 0)
            {
                H += 1;
            }
        }

        /// <summary>Opaque colour from hue, saturation and value, by Unity's formula (HDR: not clamped).</summary>
        public static Color HSVToRGB(float H, float S, float V)
        {
            var result = new Color(1, 1, 1, 1);
            if (S == 0)
            {
                result.r = V;
                result.g = V;
                result.b = V;
                return result;
            }
            if (V == 0)
            {
                return black;
            }
            float hToFloor = H * 6f;
            int sector = (int)Math.Floor(hToFloor);
            float t = hToFloor - sector;
            float lowest = V * (1 - S);
            float falling = V * (1 - S * t);
            float rising = V * (1 - S * (1 - t));
            switch (sector)
            {
                case 0:
                case 6:
                    return new Color(V, rising, lowest);
                case 1:
                    return new Color(falling, V, lowest);
                case 2:
                    return new Color(lowest, V, rising);
                case 3:
                    return new Color(lowest, falling, V);
                case 4:
                    return new Color(rising, lowest, V);
                case 5:
                case -1:
                    return new Color(V, lowest, falling);
                default:
                    return black;
            }
        }

        public static Color operator *(Color color, float factor) => new Color(color.r * factor, color.g * factor, color.b * factor, color.a * factor);
        /// <summary>
        /// Unlike Unity, whose == counts two colours equal when their distance as four-component
        /// vectors is under 1e-5, this stub's == is exact, the same as Equals.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.Equals(y);
        public static bool operator !=(Color x, Color y) => !x.Equals(y);

        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    [Serializable]
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        private static byte ToByte(float channel) => (byte)Math.Round(Math.Max(0, Math.Min(1, channel)) * 255);

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }
}
