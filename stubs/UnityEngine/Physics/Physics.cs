// Plain stand-in for the Unity engine: Physics queries (rays, sphere casts, capsule overlaps) over the scene's colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The Unity engine's QueryTriggerInteraction also has a Collide value, which this stub leaves
    /// out, so callers can only pass UseGlobal or Ignore here.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        const float Inf = float.PositiveInfinity;
        const int Default = DefaultRaycastLayers;
        const QueryTriggerInteraction Global = QueryTriggerInteraction.UseGlobal;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global)
        {
            return Nearest(Sweep(origin, origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = Default, QueryTriggerInteraction queryTriggerInteraction = Global)
        {
            return Nearest(Sweep(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        {
            return Overlap(point0, point1, radius, layerMask, queryTriggerInteraction).ToArray();
        }

        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                // Under UseGlobal this stub always keeps trigger colliders. Unity keeps them only
                // while Physics.queriesHitTriggers is true, and this stub has no such setting.
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore)
                {
                    continue;
                }
                list.Add(c);
            }
            return list;
        }

        static List<Collider> Overlap(Vector3 p0, Vector3 p1, float radius, int layerMask, QueryTriggerInteraction q)
        {
            var result = new List<Collider>();
            Vector3 min = Vector3.Min(p0, p1) - Vector3.one * radius, max = Vector3.Max(p0, p1) + Vector3.one * radius;
            var prims = new List<Prim>();
            foreach (Collider c in Candidates(layerMask, q))
            {
                Vector3 pos = c.transform.position;
                Quaternion rot = c.transform.rotation;
                c.WorldAabb(pos, rot, out Vector3 cmin, out Vector3 cmax);
                if (cmin.x > max.x || cmax.x < min.x || cmin.y > max.y || cmax.y < min.y || cmin.z > max.z || cmax.z < min.z)
                {
                    if (!c.Below(p0, pos) && !c.Below(p1, pos))
                    {
                        continue;
                    }
                }
                bool hit = c.Below(p0, pos) || c.Below(p1, pos);
                prims.Clear();
                c.Gather(pos, rot, min, max, prims);
                for (int i = 0; i < prims.Count && !hit; i++)
                {
                    hit = prims[i].SegmentDistance(p0, p1, out _, out _) <= radius;
                }
                if (hit)
                {
                    result.Add(c);
                }
            }
            return result;
        }

        // One hit per collider along the sweep of the capsule p0-p1 (radius 0 and p0 == p1: a ray), nearest first.
        static List<RaycastHit> Sweep(Vector3 p0, Vector3 p1, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool reportStartOverlaps)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-12f || maxDistance < 0f)
            {
                return hits;
            }
            Vector3 dir = direction / len;
            bool ray = radius <= 0f && p0 == p1;
            Vector3 mid = (p0 + p1) * 0.5f;
            float reach = (p1 - p0).magnitude * 0.5f + Mathf.Max(radius, 0f);
            var prims = new List<Prim>();
            foreach (Collider c in Candidates(layerMask, q))
            {
                Vector3 pos = c.transform.position;
                Quaternion rot = c.transform.rotation;
                c.WorldAabb(pos, rot, out Vector3 cmin, out Vector3 cmax);
                Vector3 grow = Vector3.one * (reach + Geo.Eps);
                if (!Geo.RayAabb(mid, dir, cmin - grow, cmax + grow, out float enter, out float exit) || exit < 0f || enter > maxDistance)
                {
                    continue;
                }
                if (!ray && (c.Below(p0, pos) || c.Below(p1, pos)))
                {
                    if (reportStartOverlaps)
                    {
                        hits.Add(new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f, collider = c });
                    }
                    continue;
                }
                if (ray && !c.IsConvex)
                {
                    if (c.RayTriangles(p0, dir, maxDistance, pos, rot, out float t, out Vector3 n))
                    {
                        hits.Add(new RaycastHit { point = p0 + dir * t, normal = n, distance = t, collider = c });
                    }
                    continue;
                }
                float from = Mathf.Max(enter, 0f), to = Mathf.Min(exit, maxDistance);
                Vector3 min = Vector3.Min(mid + dir * from, mid + dir * to) - grow, max = Vector3.Max(mid + dir * from, mid + dir * to) + grow;
                prims.Clear();
                c.Gather(pos, rot, min, max, prims);
                bool found = false, start = false;
                RaycastHit best = default;
                foreach (Prim prim in prims)
                {
                    if (!SweepPrim(prim, p0, p1, ray ? 0f : radius, dir, found ? best.distance : to, out float t, out Vector3 point, out Vector3 normal))
                    {
                        continue;
                    }
                    if (t < 0f)
                    {
                        start = true;
                        break;
                    }
                    if (!found || t < best.distance)
                    {
                        best = new RaycastHit { point = point, normal = normal, distance = t, collider = c };
                        found = true;
                    }
                }
                if (start)
                {
                    if (reportStartOverlaps && !ray)
                    {
                        hits.Add(new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f, collider = c });
                    }
                }
                else if (found)
                {
                    hits.Add(best);
                }
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        // First contact of the capsule p0-p1 (radius r) moving along dir with a convex piece; t < 0 when they overlap at the start.
        static bool SweepPrim(Prim prim, Vector3 p0, Vector3 p1, float r, Vector3 dir, float maxDistance, out float t, out Vector3 point, out Vector3 normal)
        {
            t = 0f;
            point = Vector3.zero;
            normal = Vector3.zero;
            prim.Sphere(out Vector3 pc, out float pr);
            Vector3 m = (p0 + p1) * 0.5f - pc;
            float bound = pr + (p1 - p0).magnitude * 0.5f + r + Geo.Eps;
            float b = Vector3.Dot(m, dir), disc = b * b - (m.sqrMagnitude - bound * bound);
            if (disc < 0f)
            {
                return false;
            }
            float root = Mathf.Sqrt(disc);
            float lo = Mathf.Max(0f, -b - root), hi = Mathf.Min(maxDistance, -b + root);
            if (lo > hi)
            {
                return false;
            }
            float F(float x) => prim.SegmentDistance(p0 + dir * x, p1 + dir * x, out _, out _) - r;
            if (F(lo) <= Geo.Eps)
            {
                if (lo <= 0f)
                {
                    t = -1f;
                    return true;
                }
                t = lo;
            }
            else
            {
                // F changes by at most 1 per unit of travel: F(lo) and F(hi) bound its minimum from below, and
                // stepping by F (less half the tolerance) never passes the first contact.
                float a = lo, fa = F(lo);
                if ((fa + F(hi) - (hi - lo)) * 0.5f > Geo.Eps)
                {
                    return false;
                }
                t = -1f;
                for (int k = 0; k < 16 && t < 0f; k++)
                {
                    float next = a + fa - Geo.Eps * 0.5f;
                    if (next > hi)
                    {
                        return false;
                    }
                    float fn = F(next);
                    if (fn <= Geo.Eps)
                    {
                        t = next;
                    }
                    a = next;
                    fa = fn;
                }
                if (t < 0f)
                {
                    float tm = Geo.GoldenMin(F, a, hi, 60, Geo.Eps);
                    if (F(tm) > Geo.Eps)
                    {
                        return false;
                    }
                    float c = tm;
                    for (int i = 0; i < 40 && c - a > 1e-6f; i++)
                    {
                        float mid = (a + c) * 0.5f;
                        if (F(mid) <= Geo.Eps)
                        {
                            c = mid;
                        }
                        else
                        {
                            a = mid;
                        }
                    }
                    t = c;
                }
            }
            prim.SegmentDistance(p0 + dir * t, p1 + dir * t, out Vector3 onSeg, out Vector3 onPrim);
            point = onPrim;
            if (r <= 0f && p0 == p1)
            {
                t = Mathf.Max(0f, Vector3.Dot(onPrim - p0, dir));
            }
            Vector3 sep = onSeg - onPrim;
            normal = r >= 1e-3f && sep.sqrMagnitude > 1e-12f ? sep.normalized : prim.SurfaceNormal(onPrim);
            if (prim.Kind == PrimKind.Triangle && r < 1e-3f && Vector3.Dot(normal, dir) > 0f)
            {
                normal = -normal;
            }
            return true;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
    }
}
