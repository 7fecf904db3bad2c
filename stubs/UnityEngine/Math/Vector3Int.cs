// Plain stand-in for the Unity engine: Vector3Int, a 3D vector of ints.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Vector3Int : IEquatable<Vector3Int>
    {
        /// <summary>
        /// Unlike Unity, no (x, y, z) constructor exists here; set the fields directly.
        /// </summary>
        public int x;
        public int y;
        public int z;

        public static bool operator ==(Vector3Int a, Vector3Int b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3Int a, Vector3Int b) => !(a == b);

        public bool Equals(Vector3Int other) => this == other;
        public override bool Equals(object other) => other is Vector3Int v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 4) ^ (y.GetHashCode() >> 28) ^ (z.GetHashCode() >> 4) ^ (z.GetHashCode() << 28);

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "(" + x.ToString(c) + ", " + y.ToString(c) + ", " + z.ToString(c) + ")";
        }
    }
}
