// Stand-in for Microsoft XNA Framework 3.1: Color (4 bytes packed as A8R8G8B8, in the Graphics namespace as in 3.1).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Color : IEquatable<Color>
    {
        private uint packedValue;

        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { packedValue = (uint)(a << 24 | r << 16 | g << 8 | b); }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }
        public Color(Vector3 vector) : this(vector.X, vector.Y, vector.Z) { }
        public Color(Vector4 vector) : this(vector.X, vector.Y, vector.Z, vector.W) { }
        public Color(Color rgb, byte a) : this(rgb.R, rgb.G, rgb.B, a) { }

        private static byte ToByte(float v) => (byte)Math.Round(MathHelper.Clamp(v, 0f, 1f) * 255f);
        private Color(uint argb) { packedValue = argb; }

        public uint PackedValue { get => packedValue; set => packedValue = value; }
        public byte A { get => (byte)(packedValue >> 24); set => packedValue = packedValue & 0x00FFFFFF | (uint)value << 24; }
        public byte R { get => (byte)(packedValue >> 16); set => packedValue = packedValue & 0xFF00FFFF | (uint)value << 16; }
        public byte G { get => (byte)(packedValue >> 8); set => packedValue = packedValue & 0xFFFF00FF | (uint)value << 8; }
        public byte B { get => (byte)packedValue; set => packedValue = packedValue & 0xFFFFFF00 | value; }

        public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
        public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

        public static Color Lerp(Color value1, Color value2, float amount) =>
            new Color(Vector4.Lerp(value1.ToVector4(), value2.ToVector4(), amount));

        /// <summary>
        /// This stub has only these named colors, while XNA 3.1's Color offers the full named-color
        /// set as static properties.
        /// </summary>
        public static Color TransparentBlack => new Color(0u);
        public static Color TransparentWhite => new Color(0x00FFFFFFu);
        public static Color Black => new Color(0xFF000000u);
        public static Color Blue => new Color(0xFF0000FFu);
        public static Color CornflowerBlue => new Color(0xFF6495EDu);
        public static Color DarkGray => new Color(0xFFA9A9A9u);
        public static Color DimGray => new Color(0xFF696969u);
        public static Color Gainsboro => new Color(0xFFDCDCDCu);
        public static Color Gold => new Color(0xFFFFD700u);
        public static Color Goldenrod => new Color(0xFFDAA520u);
        public static Color Gray => new Color(0xFF808080u);
        public static Color Ivory => new Color(0xFFFFFFF0u);
        public static Color LightGray => new Color(0xFFD3D3D3u);
        public static Color Lime => new Color(0xFF00FF00u);
        public static Color Orange => new Color(0xFFFFA500u);
        public static Color Pink => new Color(0xFFFFC0CBu);
        public static Color Red => new Color(0xFFFF0000u);
        public static Color Silver => new Color(0xFFC0C0C0u);
        public static Color White => new Color(0xFFFFFFFFu);
        public static Color WhiteSmoke => new Color(0xFFF5F5F5u);

        public static bool operator ==(Color a, Color b) => a.packedValue == b.packedValue;
        public static bool operator !=(Color a, Color b) => a.packedValue != b.packedValue;
        public bool Equals(Color other) => packedValue == other.packedValue;
        public override bool Equals(object obj) => obj is Color c && this == c;
        public override int GetHashCode() => packedValue.GetHashCode();
        public override string ToString() => $"{{R:{R} G:{G} B:{B} A:{A}}}";
    }
}
