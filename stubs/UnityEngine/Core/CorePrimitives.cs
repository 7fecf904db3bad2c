// Plain stand-in for the Unity engine: GameObject.CreatePrimitive and its generated meshes.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class CorePrimitives
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_Meshes = new Dictionary<PrimitiveType, Mesh>();
        static Material s_DefaultMaterial;

        internal static GameObject Create(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Mesh mesh = MeshFor(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = DefaultMaterial();
            switch (type)
            {
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                default:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
            }
            return go;
        }

        internal static void Reset()
        {
            s_Meshes.Clear();
            s_DefaultMaterial = null;
        }

        static Material DefaultMaterial()
        {
            if (!CoreEngine.IsAlive(s_DefaultMaterial))
            {
                s_DefaultMaterial = EngineHost.Asset(() => new Material(Shader.Find("Standard")));
                s_DefaultMaterial.name = "Default-Material";
            }
            return s_DefaultMaterial;
        }

        /// <summary>
        /// Unity ships its primitives as built-in meshes, whereas this stub builds each one in code
        /// on first use and caches it by type, keeping Unity's sizes: a cube and quad of 1 unit, a
        /// sphere of diameter 1, a capsule and cylinder 2 high with radius 0.5, and a plane of 10
        /// by 10 units.
        /// </summary>
        static Mesh MeshFor(PrimitiveType type)
        {
            if (s_Meshes.TryGetValue(type, out Mesh cached) && CoreEngine.IsAlive(cached))
            {
                return cached;
            }
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            switch (type)
            {
                case PrimitiveType.Cube:
                    Cube(vertices, uvs, triangles);
                    break;
                case PrimitiveType.Plane:
                    Grid(vertices, uvs, triangles, 10, 10f);
                    break;
                case PrimitiveType.Quad:
                    Quad(vertices, uvs, triangles);
                    break;
                default:
                    Revolve(vertices, uvs, triangles, Profile(type), 24);
                    break;
            }
            Mesh mesh = EngineHost.Asset(() => new Mesh());
            mesh.name = type.ToString();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            s_Meshes[type] = mesh;
            return mesh;
        }

        // Adds triangle a,b,c so that its winding faces along the outward direction.
        static void Triangle(List<Vector3> v, List<int> tris, int a, int b, int c, Vector3 outward)
        {
            if (Vector3.Dot(Vector3.Cross(v[b] - v[a], v[c] - v[a]), outward) >= 0f)
            {
                tris.Add(a);
                tris.Add(b);
                tris.Add(c);
            }
            else
            {
                tris.Add(a);
                tris.Add(c);
                tris.Add(b);
            }
        }

        static void Cube(List<Vector3> v, List<Vector2> uv, List<int> tris)
        {
            Vector3[] normals = { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.right, Vector3.left };
            foreach (Vector3 n in normals)
            {
                Vector3 a = new Vector3(n.y, n.z, n.x);
                Vector3 b = Vector3.Cross(n, a);
                int start = v.Count;
                v.Add((n - a - b) * 0.5f);
                v.Add((n + a - b) * 0.5f);
                v.Add((n + a + b) * 0.5f);
                v.Add((n - a + b) * 0.5f);
                uv.Add(new Vector2(0f, 0f));
                uv.Add(new Vector2(1f, 0f));
                uv.Add(new Vector2(1f, 1f));
                uv.Add(new Vector2(0f, 1f));
                Triangle(v, tris, start, start + 1, start + 2, n);
                Triangle(v, tris, start, start + 2, start + 3, n);
            }
        }

        static void Grid(List<Vector3> v, List<Vector2> uv, List<int> tris, int cells, float size)
        {
            for (int z = 0; z <= cells; z++)
            {
                for (int x = 0; x <= cells; x++)
                {
                    v.Add(new Vector3(size * (x / (float)cells - 0.5f), 0f, size * (z / (float)cells - 0.5f)));
                    uv.Add(new Vector2(x / (float)cells, z / (float)cells));
                }
            }
            for (int z = 0; z < cells; z++)
            {
                for (int x = 0; x < cells; x++)
                {
                    int i = z * (cells + 1) + x;
                    Triangle(v, tris, i, i + cells + 1, i + 1, Vector3.up);
                    Triangle(v, tris, i + 1, i + cells + 1, i + cells + 2, Vector3.up);
                }
            }
        }

        static void Quad(List<Vector3> v, List<Vector2> uv, List<int> tris)
        {
            v.Add(new Vector3(-0.5f, -0.5f, 0f));
            v.Add(new Vector3(0.5f, -0.5f, 0f));
            v.Add(new Vector3(-0.5f, 0.5f, 0f));
            v.Add(new Vector3(0.5f, 0.5f, 0f));
            uv.Add(new Vector2(0f, 0f));
            uv.Add(new Vector2(1f, 0f));
            uv.Add(new Vector2(0f, 1f));
            uv.Add(new Vector2(1f, 1f));
            Triangle(v, tris, 0, 3, 1, Vector3.back);
            Triangle(v, tris, 3, 0, 2, Vector3.back);
        }

        // Rings from top to bottom as (height, radius).
        static List<Vector2> Profile(PrimitiveType type)
        {
            var rings = new List<Vector2>();
            if (type == PrimitiveType.Cylinder)
            {
                rings.Add(new Vector2(1f, 0f));
                rings.Add(new Vector2(1f, 0.5f));
                rings.Add(new Vector2(1f, 0.5f));
                rings.Add(new Vector2(-1f, 0.5f));
                rings.Add(new Vector2(-1f, 0.5f));
                rings.Add(new Vector2(-1f, 0f));
                return rings;
            }
            const int steps = 16;
            for (int k = 0; k <= steps; k++)
            {
                float theta = Mathf.PI * k / steps;
                float y = 0.5f * Mathf.Cos(theta);
                float r = 0.5f * Mathf.Sin(theta);
                if (type == PrimitiveType.Capsule)
                {
                    if (k == steps / 2)
                    {
                        rings.Add(new Vector2(0.5f, r));
                        rings.Add(new Vector2(-0.5f, r));
                        continue;
                    }
                    y += k < steps / 2 ? 0.5f : -0.5f;
                }
                rings.Add(new Vector2(y, k == 0 || k == steps ? 0f : r));
            }
            return rings;
        }

        static void Revolve(List<Vector3> v, List<Vector2> uv, List<int> tris, List<Vector2> rings, int segments)
        {
            for (int i = 0; i < rings.Count; i++)
            {
                for (int j = 0; j <= segments; j++)
                {
                    float phi = 2f * Mathf.PI * j / segments;
                    v.Add(new Vector3(Mathf.Cos(phi) * rings[i].y, rings[i].x, Mathf.Sin(phi) * rings[i].y));
                    uv.Add(new Vector2(j / (float)segments, 1f - i / (float)(rings.Count - 1)));
                }
            }
            for (int i = 0; i + 1 < rings.Count; i++)
            {
                if (rings[i] == rings[i + 1])
                {
                    continue;
                }
                for (int j = 0; j < segments; j++)
                {
                    int a = i * (segments + 1) + j;
                    int b = a + 1;
                    int c = a + segments + 1;
                    int d = c + 1;
                    float phi = 2f * Mathf.PI * (j + 0.5f) / segments;
                    Vector3 radial = new Vector3(Mathf.Cos(phi), 0f, Mathf.Sin(phi));
                    Vector3 outward = rings[i].x == rings[i + 1].x ? new Vector3(0f, Mathf.Sign(rings[i].x), 0f) : radial + new Vector3(0f, (rings[i].x + rings[i + 1].x) * 0.5f, 0f);
                    if (rings[i].y > 0f)
                    {
                        Triangle(v, tris, a, b, c, outward);
                    }
                    if (rings[i + 1].y > 0f)
                    {
                        Triangle(v, tris, b, d, c, outward);
                    }
                }
            }
        }
    }
}
