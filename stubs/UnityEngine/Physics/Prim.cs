// Plain stand-in for the Unity engine: the convex pieces (capsule/sphere, box, triangle) physics queries test against.
using System;

namespace UnityEngine
{
    internal enum PrimKind { Capsule, Box, Triangle }

    internal struct Prim
    {
        public PrimKind Kind;
        public Vector3 A, B, C;
        public float R;
        public Quaternion Rot;
        public Vector3 Half;
        public bool SolidBelow;

        public static Prim Capsule(Vector3 a, Vector3 b, float r) => new Prim { Kind = PrimKind.Capsule, A = a, B = b, R = r };
        public static Prim Box(Vector3 c, Quaternion rot, Vector3 half) => new Prim { Kind = PrimKind.Box, A = c, Rot = rot, Half = half };

        public static Prim Triangle(Vector3 a, Vector3 b, Vector3 c, bool solidBelow)
        {
            return new Prim { Kind = PrimKind.Triangle, A = a, B = b, C = c, SolidBelow = solidBelow };
        }

        public Vector3 TriNormal => Vector3.Cross(B - A, C - A).normalized;

        public void Sphere(out Vector3 center, out float radius)
        {
            switch (Kind)
            {
                case PrimKind.Capsule:
                    center = (A + B) * 0.5f;
                    radius = (B - A).magnitude * 0.5f + R;
                    break;
                case PrimKind.Box:
                    center = A;
                    radius = Half.magnitude;
                    break;
                default:
                    center = (A + B + C) / 3f;
                    radius = Mathf.Max((A - center).magnitude, Mathf.Max((B - center).magnitude, (C - center).magnitude));
                    break;
            }
        }

        public Vector3 Closest(Vector3 p)
        {
            switch (Kind)
            {
                case PrimKind.Capsule:
                {
                    Vector3 s = Geo.ClosestOnSegment(p, A, B);
                    Vector3 d = p - s;
                    float m = d.magnitude;
                    return m <= R ? p : s + d * (R / m);
                }
                case PrimKind.Box:
                {
                    Vector3 l = Quaternion.Inverse(Rot) * (p - A);
                    l = new Vector3(Mathf.Clamp(l.x, -Half.x, Half.x), Mathf.Clamp(l.y, -Half.y, Half.y), Mathf.Clamp(l.z, -Half.z, Half.z));
                    return A + Rot * l;
                }
                default:
                    return Geo.ClosestOnTriangle(p, A, B, C);
            }
        }

        public Vector3 SurfaceNormal(Vector3 surfacePoint)
        {
            switch (Kind)
            {
                case PrimKind.Capsule:
                {
                    Vector3 d = surfacePoint - Geo.ClosestOnSegment(surfacePoint, A, B);
                    return d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up;
                }
                case PrimKind.Box:
                {
                    Vector3 l = Quaternion.Inverse(Rot) * (surfacePoint - A);
                    float rx = Half.x > 0f ? Mathf.Abs(l.x) / Half.x : 0f;
                    float ry = Half.y > 0f ? Mathf.Abs(l.y) / Half.y : 0f;
                    float rz = Half.z > 0f ? Mathf.Abs(l.z) / Half.z : 0f;
                    Vector3 n = rx >= ry && rx >= rz ? new Vector3(Mathf.Sign(l.x), 0f, 0f)
                        : ry >= rz ? new Vector3(0f, Mathf.Sign(l.y), 0f) : new Vector3(0f, 0f, Mathf.Sign(l.z));
                    return Rot * n;
                }
                default:
                    return TriNormal;
            }
        }

        // Distance from the segment s0-s1 to this solid (0 when they touch), with the closest points.
        public float SegmentDistance(Vector3 s0, Vector3 s1, out Vector3 onSeg, out Vector3 onPrim)
        {
            if (Kind == PrimKind.Capsule)
            {
                Geo.ClosestSegmentSegment(s0, s1, A, B, out onSeg, out Vector3 axis);
                Vector3 d = onSeg - axis;
                float m = d.magnitude;
                onPrim = m <= R ? onSeg : axis + d * (R / m);
                return Mathf.Max(0f, m - R);
            }
            if (Kind == PrimKind.Triangle)
            {
                return Geo.SegmentTriangle(s0, s1, A, B, C, out onSeg, out onPrim);
            }
            float s = 0f;
            if ((s1 - s0).sqrMagnitude > 1e-12f)
            {
                Vector3 a0 = s0, a1 = s1;
                Prim self = this;
                s = Geo.GoldenMin(t => (Vector3.Lerp(a0, a1, t) - self.Closest(Vector3.Lerp(a0, a1, t))).magnitude, 0f, 1f, 40);
            }
            onSeg = Vector3.Lerp(s0, s1, s);
            onPrim = Closest(onSeg);
            return (onSeg - onPrim).magnitude;
        }
    }

    internal static class Geo
    {
        public const float Eps = 1e-4f;

        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f)
            {
                return a;
            }
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        public static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a <= 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom != 0f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
            {
                return a;
            }
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                return b;
            }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                return a + ab * (d1 / (d1 - d3));
            }
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                return c;
            }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                return a + ac * (d2 / (d2 - d6));
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        // Front-face ray/triangle test (Unity's clockwise winding); t along the unit direction.
        public static bool RayTriangle(Vector3 o, Vector3 dir, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 n = Vector3.Cross(e1, e2);
            if (Vector3.Dot(dir, n) >= 0f)
            {
                return false;
            }
            Vector3 pv = Vector3.Cross(dir, e2);
            float det = Vector3.Dot(e1, pv);
            if (Mathf.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 tv = o - a;
            float u = Vector3.Dot(tv, pv) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 qv = Vector3.Cross(tv, e1);
            float v = Vector3.Dot(dir, qv) * inv;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            t = Vector3.Dot(e2, qv) * inv;
            return t >= 0f;
        }

        // Ray against an axis-aligned box: the [enter, exit] interval along the ray, false when it misses.
        public static bool RayAabb(Vector3 o, Vector3 dir, Vector3 min, Vector3 max, out float enter, out float exit)
        {
            enter = float.NegativeInfinity;
            exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dir[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o[i]) / dir[i], t2 = (max[i] - o[i]) / dir[i];
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                enter = Mathf.Max(enter, t1);
                exit = Mathf.Min(exit, t2);
                if (enter > exit)
                {
                    return false;
                }
            }
            return true;
        }

        public static float SegmentTriangle(Vector3 s0, Vector3 s1, Vector3 a, Vector3 b, Vector3 c, out Vector3 onSeg, out Vector3 onTri)
        {
            Vector3 n = Vector3.Cross(b - a, c - a);
            float d0 = Vector3.Dot(s0 - a, n), d1 = Vector3.Dot(s1 - a, n);
            if (d0 * d1 <= 0f && d0 != d1)
            {
                Vector3 p = s0 + (s1 - s0) * (d0 / (d0 - d1));
                Vector3 q = ClosestOnTriangle(p, a, b, c);
                if ((q - p).sqrMagnitude < 1e-10f)
                {
                    onSeg = onTri = p;
                    return 0f;
                }
            }
            onSeg = s0;
            onTri = ClosestOnTriangle(s0, a, b, c);
            float best = (onSeg - onTri).sqrMagnitude;
            Vector3 t1 = ClosestOnTriangle(s1, a, b, c);
            if ((s1 - t1).sqrMagnitude < best)
            {
                onSeg = s1;
                onTri = t1;
                best = (s1 - t1).sqrMagnitude;
            }
            for (int e = 0; e < 3; e++)
            {
                Vector3 e0 = e == 0 ? a : e == 1 ? b : c, e1 = e == 0 ? b : e == 1 ? c : a;
                ClosestSegmentSegment(s0, s1, e0, e1, out Vector3 cs, out Vector3 ce);
                if ((cs - ce).sqrMagnitude < best)
                {
                    onSeg = cs;
                    onTri = ce;
                    best = (cs - ce).sqrMagnitude;
                }
            }
            return Mathf.Sqrt(best);
        }

        // Minimum of a convex function on [lo, hi]; stops early at a point where f <= stopAt.
        public static float GoldenMin(Func<float, float> f, float lo, float hi, int iterations, float stopAt = float.NegativeInfinity)
        {
            const float g = 0.618034f;
            float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
            float f1 = f(x1), f2 = f(x2);
            for (int i = 0; i < iterations && hi - lo > 1e-7f; i++)
            {
                if (f1 <= stopAt)
                {
                    return x1;
                }
                if (f2 <= stopAt)
                {
                    return x2;
                }
                if (f1 <= f2)
                {
                    hi = x2;
                    x2 = x1;
                    f2 = f1;
                    x1 = hi - g * (hi - lo);
                    f1 = f(x1);
                }
                else
                {
                    lo = x1;
                    x1 = x2;
                    f1 = f2;
                    x2 = lo + g * (hi - lo);
                    f2 = f(x2);
                }
            }
            float m = (lo + hi) * 0.5f;
            float fm = f(m), flo = f(lo), fhi = f(hi);
            return fm <= flo && fm <= fhi ? m : flo <= fhi ? lo : hi;
        }
    }
}
