// Plain stand-in for the Unity engine: Color32, an RGBA color of bytes.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color32 : IEquatable<Color32>
    {
        /// <summary>
        /// This stub has no four-byte constructor and no conversion to or from Color, whereas
        /// Unity's Color32 has both.
        /// </summary>
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public bool Equals(Color32 other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object other) => other is Color32 c && Equals(c);
        public override int GetHashCode() => r | (g << 8) | (b << 16) | (a << 24);

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "RGBA(" + r.ToString(c) + ", " + g.ToString(c) + ", " + b.ToString(c) + ", " + a.ToString(c) + ")";
        }
    }
}
