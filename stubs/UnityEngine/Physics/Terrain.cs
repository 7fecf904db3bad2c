// Plain stand-in for the Unity engine: Terrain, TerrainData (a heightmap over a size) and TerrainCollider.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        int m_Resolution = 33;
        Vector3 m_Size = new Vector3(1000f, 600f, 1000f);
        float[] m_Heights = new float[33 * 33];

        public Vector3 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        public int heightmapResolution
        {
            get => m_Resolution;
            // This stub accepts any resolution of 2 or more and keeps it as given. Unity clamps
            // the heightmap resolution to the range 33 to 4097 and rounds it to a power of two
            // plus one.
            set
            {
                m_Resolution = Mathf.Max(2, value);
                m_Heights = new float[m_Resolution * m_Resolution];
            }
        }

        /// <summary>
        /// This stub silently skips samples that fall outside the heightmap. Unity's SetHeights
        /// throws when the region at xBase, yBase runs past the heightmap's bounds.
        /// </summary>
        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++)
            {
                for (int x = 0; x < heights.GetLength(1); x++)
                {
                    int px = xBase + x, py = yBase + y;
                    if (px >= 0 && py >= 0 && px < m_Resolution && py < m_Resolution)
                    {
                        m_Heights[py * m_Resolution + px] = Mathf.Clamp01(heights[y, x]);
                    }
                }
            }
        }

        public float GetHeight(int x, int y) => Sample(x, y) * m_Size.y;

        public float GetInterpolatedHeight(float x, float y)
        {
            Cell(x, y, out int cx, out int cz, out float fx, out float fz);
            float h00 = GetHeight(cx, cz), h10 = GetHeight(cx + 1, cz), h01 = GetHeight(cx, cz + 1), h11 = GetHeight(cx + 1, cz + 1);
            return fx >= fz ? h00 + fx * (h10 - h00) + fz * (h11 - h10) : h00 + fz * (h01 - h00) + fx * (h11 - h01);
        }

        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            Cell(x, y, out int cx, out int cz, out float fx, out float fz);
            Vector3 n0 = Vector3.Lerp(VertexNormal(cx, cz), VertexNormal(cx + 1, cz), fx);
            Vector3 n1 = Vector3.Lerp(VertexNormal(cx, cz + 1), VertexNormal(cx + 1, cz + 1), fx);
            return Vector3.Lerp(n0, n1, fz).normalized;
        }

        internal float CellWidth => m_Size.x / (m_Resolution - 1);
        internal float CellLength => m_Size.z / (m_Resolution - 1);
        internal int Resolution => m_Resolution;

        float Sample(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_Resolution - 1);
            y = Mathf.Clamp(y, 0, m_Resolution - 1);
            return m_Heights[y * m_Resolution + x];
        }

        void Cell(float x, float y, out int cx, out int cz, out float fx, out float fz)
        {
            float gx = Mathf.Clamp01(x) * (m_Resolution - 1), gz = Mathf.Clamp01(y) * (m_Resolution - 1);
            cx = Mathf.Min((int)gx, m_Resolution - 2);
            cz = Mathf.Min((int)gz, m_Resolution - 2);
            fx = gx - cx;
            fz = gz - cz;
        }

        Vector3 VertexNormal(int x, int z)
        {
            float dx = (GetHeight(x + 1, z) - GetHeight(x - 1, z)) / ((Mathf.Min(x + 1, m_Resolution - 1) - Mathf.Max(x - 1, 0)) * CellWidth);
            float dz = (GetHeight(x, z + 1) - GetHeight(x, z - 1)) / ((Mathf.Min(z + 1, m_Resolution - 1) - Mathf.Max(z - 1, 0)) * CellLength);
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        // The two upward-facing triangles of cell (cx, cz), in world space for a terrain at pos.
        internal void CellTriangles(int cx, int cz, Vector3 pos, out Vector3 p00, out Vector3 p10, out Vector3 p01, out Vector3 p11)
        {
            float w = CellWidth, l = CellLength;
            p00 = pos + new Vector3(cx * w, GetHeight(cx, cz), cz * l);
            p10 = pos + new Vector3((cx + 1) * w, GetHeight(cx + 1, cz), cz * l);
            p01 = pos + new Vector3(cx * w, GetHeight(cx, cz + 1), (cz + 1) * l);
            p11 = pos + new Vector3((cx + 1) * w, GetHeight(cx + 1, cz + 1), (cz + 1) * l);
        }
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public float heightmapPixelError { get; set; } = 5f;

        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null)
            {
                return 0f;
            }
            Vector3 p = transform.position, s = terrainData.size;
            return terrainData.GetInterpolatedHeight((worldPosition.x - p.x) / s.x, (worldPosition.z - p.z) / s.z);
        }

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            var go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = assignTerrain;
            go.AddComponent<TerrainCollider>().terrainData = assignTerrain;
            return go;
        }
    }

    public sealed class TerrainCollider : Collider
    {
        TerrainData m_Data;

        public TerrainData terrainData
        {
            // When nothing has been assigned, this stub falls back to the TerrainData of a Terrain
            // on the same GameObject. Unity's TerrainCollider uses only the data assigned to it
            // and stays null otherwise.
            get
            {
                if (m_Data != null)
                {
                    return m_Data;
                }
                Terrain t = GetComponent<Terrain>();
                return t != null ? t.terrainData : null;
            }
            set => m_Data = value;
        }

        internal override bool IsConvex => false;

        internal override void WorldAabb(Vector3 pos, Quaternion rot, out Vector3 min, out Vector3 max)
        {
            Vector3 s = terrainData != null ? terrainData.size : Vector3.zero;
            min = pos;
            max = pos + s;
        }

        internal override bool Below(Vector3 p, Vector3 pos)
        {
            TerrainData td = terrainData;
            if (td == null)
            {
                return false;
            }
            Vector3 s = td.size;
            float x = (p.x - pos.x) / s.x, z = (p.z - pos.z) / s.z;
            return x >= 0f && x <= 1f && z >= 0f && z <= 1f && p.y < pos.y + td.GetInterpolatedHeight(x, z);
        }

        internal override void Gather(Vector3 pos, Quaternion rot, Vector3 min, Vector3 max, List<Prim> prims)
        {
            TerrainData td = terrainData;
            if (td == null)
            {
                return;
            }
            int last = td.Resolution - 2;
            int x0 = Mathf.Max(0, Mathf.FloorToInt((min.x - pos.x) / td.CellWidth)), x1 = Mathf.Min(last, Mathf.FloorToInt((max.x - pos.x) / td.CellWidth));
            int z0 = Mathf.Max(0, Mathf.FloorToInt((min.z - pos.z) / td.CellLength)), z1 = Mathf.Min(last, Mathf.FloorToInt((max.z - pos.z) / td.CellLength));
            for (int z = z0; z <= z1; z++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    td.CellTriangles(x, z, pos, out Vector3 p00, out Vector3 p10, out Vector3 p01, out Vector3 p11);
                    prims.Add(Prim.Triangle(p00, p11, p10, true));
                    prims.Add(Prim.Triangle(p00, p01, p11, true));
                }
            }
        }

        internal override bool RayTriangles(Vector3 o, Vector3 dir, float maxDistance, Vector3 pos, Quaternion rot, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            TerrainData td = terrainData;
            if (td == null || Below(o, pos) || !Geo.RayAabb(o, dir, pos - Vector3.one * 0.001f, pos + td.size + Vector3.one * 0.001f, out float enter, out float exit))
            {
                return false;
            }
            enter = Mathf.Max(enter, 0f);
            exit = Mathf.Min(exit, maxDistance);
            if (enter > exit)
            {
                return false;
            }
            float w = td.CellWidth, l = td.CellLength;
            int last = td.Resolution - 2;
            Vector3 start = o + dir * enter;
            int cx = Mathf.Clamp(Mathf.FloorToInt((start.x - pos.x) / w), 0, last), cz = Mathf.Clamp(Mathf.FloorToInt((start.z - pos.z) / l), 0, last);
            int stepX = dir.x > 0f ? 1 : -1, stepZ = dir.z > 0f ? 1 : -1;
            float tDeltaX = Mathf.Abs(dir.x) > 1e-12f ? w / Mathf.Abs(dir.x) : float.PositiveInfinity;
            float tDeltaZ = Mathf.Abs(dir.z) > 1e-12f ? l / Mathf.Abs(dir.z) : float.PositiveInfinity;
            float tMaxX = Mathf.Abs(dir.x) > 1e-12f ? ((pos.x + (cx + (stepX > 0 ? 1 : 0)) * w) - o.x) / dir.x : float.PositiveInfinity;
            float tMaxZ = Mathf.Abs(dir.z) > 1e-12f ? ((pos.z + (cz + (stepZ > 0 ? 1 : 0)) * l) - o.z) / dir.z : float.PositiveInfinity;
            while (cx >= 0 && cz >= 0 && cx <= last && cz <= last)
            {
                td.CellTriangles(cx, cz, pos, out Vector3 p00, out Vector3 p10, out Vector3 p01, out Vector3 p11);
                bool hit = false;
                float best = exit;
                if (Geo.RayTriangle(o, dir, p00, p11, p10, out float t1) && t1 <= best)
                {
                    best = t1;
                    normal = Vector3.Cross(p11 - p00, p10 - p00).normalized;
                    hit = true;
                }
                if (Geo.RayTriangle(o, dir, p00, p01, p11, out float t2) && t2 <= best)
                {
                    best = t2;
                    normal = Vector3.Cross(p01 - p00, p11 - p00).normalized;
                    hit = true;
                }
                if (hit)
                {
                    t = best;
                    return true;
                }
                if (tMaxX < tMaxZ)
                {
                    if (tMaxX > exit)
                    {
                        break;
                    }
                    cx += stepX;
                    tMaxX += tDeltaX;
                }
                else
                {
                    if (tMaxZ > exit)
                    {
                        break;
                    }
                    cz += stepZ;
                    tMaxZ += tDeltaZ;
                }
            }
            return false;
        }
    }
}
