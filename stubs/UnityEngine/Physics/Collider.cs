// Plain stand-in for the Unity engine: Collider and the Box, Sphere, Capsule and Mesh colliders (shapes from transform and fields).
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        internal virtual bool IsConvex => true;

        internal virtual bool Below(Vector3 p, Vector3 pos) => false;

        internal virtual bool RayTriangles(Vector3 o, Vector3 dir, float maxDistance, Vector3 pos, Quaternion rot, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            return false;
        }

        // The convex pieces of this collider at the given pose that may touch the world box min..max.
        internal abstract void Gather(Vector3 pos, Quaternion rot, Vector3 min, Vector3 max, List<Prim> prims);

        internal virtual void WorldAabb(Vector3 pos, Quaternion rot, out Vector3 min, out Vector3 max)
        {
            var prims = new List<Prim>();
            Gather(pos, rot, Vector3.zero, Vector3.zero, prims);
            min = Vector3.one * float.PositiveInfinity;
            max = Vector3.one * float.NegativeInfinity;
            foreach (Prim p in prims)
            {
                if (p.Kind == PrimKind.Box)
                {
                    Vector3 ax = p.Rot * new Vector3(p.Half.x, 0f, 0f), ay = p.Rot * new Vector3(0f, p.Half.y, 0f), az = p.Rot * new Vector3(0f, 0f, p.Half.z);
                    Vector3 e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                    min = Vector3.Min(min, p.A - e);
                    max = Vector3.Max(max, p.A + e);
                }
                else
                {
                    Vector3 r = Vector3.one * p.R;
                    min = Vector3.Min(min, Vector3.Min(p.A, p.B) - r);
                    max = Vector3.Max(max, Vector3.Max(p.A, p.B) + r);
                }
            }
        }

        internal Vector3 AbsScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        internal Vector3 WorldCenter(Vector3 center, Vector3 pos, Quaternion rot) => pos + rot * Vector3.Scale(center, transform.lossyScale);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void Gather(Vector3 pos, Quaternion rot, Vector3 min, Vector3 max, List<Prim> prims)
        {
            Vector3 s = Vector3.Scale(size, AbsScale) * 0.5f;
            prims.Add(Prim.Box(WorldCenter(center, pos, rot), rot, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override void Gather(Vector3 pos, Quaternion rot, Vector3 min, Vector3 max, List<Prim> prims)
        {
            Vector3 s = AbsScale;
            Vector3 c = WorldCenter(center, pos, rot);
            prims.Add(Prim.Capsule(c, c, Mathf.Abs(radius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z))));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override void Gather(Vector3 pos, Quaternion rot, Vector3 min, Vector3 max, List<Prim> prims)
        {
            Vector3 s = AbsScale;
            int d = Mathf.Clamp(direction, 0, 2);
            float r = Mathf.Abs(radius) * (d == 0 ? Mathf.Max(s.y, s.z) : d == 1 ? Mathf.Max(s.x, s.z) : Mathf.Max(s.x, s.y));
            float half = Mathf.Max(0f, Mathf.Abs(height) * s[d] * 0.5f - r);
            Vector3 axis = rot * (d == 0 ? Vector3.right : d == 1 ? Vector3.up : Vector3.forward);
            Vector3 c = WorldCenter(center, pos, rot);
            prims.Add(Prim.Capsule(c - axis * half, c + axis * half, r));
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Always false in this stub, so a mesh is only ever treated as loose triangles. Unity's
        /// MeshCollider has a convex property that, when set, makes it act as a convex hull; this
        /// stub has no such property.
        /// </summary>
        internal override bool IsConvex => false;

        void Triangles(Vector3 pos, Quaternion rot, System.Action<Vector3, Vector3, Vector3> each)
        {
            if (sharedMesh == null)
            {
                return;
            }
            Vector3[] v = sharedMesh.vertices;
            int[] tris = sharedMesh.triangles;
            Vector3 s = transform.lossyScale;
            var w = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                w[i] = pos + rot * Vector3.Scale(v[i], s);
            }
            bool flip = s.x * s.y * s.z < 0f;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                if (flip)
                {
                    each(w[tris[i]], w[tris[i + 2]], w[tris[i + 1]]);
                }
                else
                {
                    each(w[tris[i]], w[tris[i + 1]], w[tris[i + 2]]);
                }
            }
        }

        internal override void Gather(Vector3 pos, Quaternion rot, Vector3 min, Vector3 max, List<Prim> prims)
        {
            bool all = min == max;
            Triangles(pos, rot, (a, b, c) =>
            {
                Vector3 lo = Vector3.Min(a, Vector3.Min(b, c)), hi = Vector3.Max(a, Vector3.Max(b, c));
                if (all || (lo.x <= max.x && hi.x >= min.x && lo.y <= max.y && hi.y >= min.y && lo.z <= max.z && hi.z >= min.z))
                {
                    prims.Add(Prim.Triangle(a, b, c, false));
                }
            });
        }

        internal override void WorldAabb(Vector3 pos, Quaternion rot, out Vector3 min, out Vector3 max)
        {
            Vector3 lo = Vector3.one * float.PositiveInfinity, hi = Vector3.one * float.NegativeInfinity;
            Triangles(pos, rot, (a, b, c) =>
            {
                lo = Vector3.Min(lo, Vector3.Min(a, Vector3.Min(b, c)));
                hi = Vector3.Max(hi, Vector3.Max(a, Vector3.Max(b, c)));
            });
            min = lo;
            max = hi;
        }

        internal override bool RayTriangles(Vector3 o, Vector3 dir, float maxDistance, Vector3 pos, Quaternion rot, out float t, out Vector3 normal)
        {
            float best = maxDistance;
            bool found = false;
            Vector3 n = Vector3.zero;
            Triangles(pos, rot, (a, b, c) =>
            {
                if (Geo.RayTriangle(o, dir, a, b, c, out float ti) && ti <= best)
                {
                    best = ti;
                    n = Vector3.Cross(b - a, c - a).normalized;
                    found = true;
                }
            });
            t = best;
            normal = n;
            return found;
        }
    }
}
