// Plain stand-in for the Unity engine: Mesh (real vertex and index arrays, recalculated normals, tangents and bounds, combining), CombineInstance, BoneWeight.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct BoneWeight
    {
        float m_Weight0;
        float m_Weight1;
        float m_Weight2;
        float m_Weight3;
        int m_BoneIndex0;
        int m_BoneIndex1;
        int m_BoneIndex2;
        int m_BoneIndex3;

        public float weight0 { get => m_Weight0; set => m_Weight0 = value; }
        public float weight1 { get => m_Weight1; set => m_Weight1 = value; }
        public float weight2 { get => m_Weight2; set => m_Weight2 = value; }
        public float weight3 { get => m_Weight3; set => m_Weight3 = value; }
        public int boneIndex0 { get => m_BoneIndex0; set => m_BoneIndex0 = value; }
        public int boneIndex1 { get => m_BoneIndex1; set => m_BoneIndex1 = value; }
        public int boneIndex2 { get => m_BoneIndex2; set => m_BoneIndex2 = value; }
        public int boneIndex3 { get => m_BoneIndex3; set => m_BoneIndex3 = value; }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    // Stored arrays are never changed in place (setters store copies, getters hand out copies), so clones may share them.
    public sealed class Mesh : Object
    {
        static readonly Vector3[] s_NoV3 = new Vector3[0];

        Vector3[] m_Vertices = s_NoV3;
        Vector3[] m_Normals = s_NoV3;
        Vector4[] m_Tangents = new Vector4[0];
        Color[] m_Colors = new Color[0];
        BoneWeight[] m_BoneWeights = new BoneWeight[0];
        Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        // UV channels 0..7, stored as Vector4.
        Vector4[][] m_UVs = new Vector4[8][];
        int[][] m_SubMeshes = { new int[0] };
        int[] m_BaseVertex = { 0 };
        Bounds m_Bounds;

        public IndexFormat indexFormat = IndexFormat.UInt16;

        public Mesh()
        {
            name = "";
        }

        public int vertexCount => m_Vertices.Length;
        /// <summary>
        /// Fixed at 0 in this stub, which keeps no blend shapes; Unity returns the number of blend
        /// shapes the mesh holds.
        /// </summary>
        public int blendShapeCount => 0;

        public Bounds bounds
        {
            get => m_Bounds;
            set => m_Bounds = value;
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                Vector3[] v = value == null ? s_NoV3 : (Vector3[])value.Clone();
                if (v.Length != m_Vertices.Length)
                {
                    // A new vertex count resizes the other vertex channels that hold data, as in Unity.
                    m_Normals = Resized(m_Normals, v.Length);
                    m_Tangents = Resized(m_Tangents, v.Length);
                    m_Colors = Resized(m_Colors, v.Length);
                    m_BoneWeights = Resized(m_BoneWeights, v.Length);
                    for (int c = 0; c < m_UVs.Length; c++)
                    {
                        SetChannel(c, m_UVs[c] == null ? null : Resized(m_UVs[c], v.Length));
                    }
                }
                m_Vertices = v;
            }
        }

        static T[] Resized<T>(T[] a, int n)
        {
            if (a.Length == 0)
            {
                return a;
            }
            T[] r = new T[n];
            Array.Copy(a, r, Math.Min(n, a.Length));
            return r;
        }

        void SetChannel(int channel, Vector4[] values)
        {
            var u = (Vector4[][])m_UVs.Clone();
            u[channel] = values;
            m_UVs = u;
        }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        /// <summary>
        /// These setters store any length without a check; Unity logs an error and does not assign
        /// when the array's length differs from vertexCount. The uv setter below behaves the same
        /// way.
        /// </summary>
        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => Copy(m_Tangents); set => m_Tangents = Copy(value); }
        public BoneWeight[] boneWeights { get => Copy(m_BoneWeights); set => m_BoneWeights = Copy(value); }
        public Matrix4x4[] bindposes { get => Copy(m_Bindposes); set => m_Bindposes = Copy(value); }

        public Vector2[] uv { get => GetUV2(0); set => SetUV2(0, value); }

        Vector2[] GetUV2(int channel)
        {
            Vector4[] src = m_UVs[channel];
            if (src == null)
            {
                return new Vector2[0];
            }
            var r = new Vector2[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                r[i] = new Vector2(src[i].x, src[i].y);
            }
            return r;
        }

        void SetUV2(int channel, Vector2[] value)
        {
            if (value == null || value.Length == 0)
            {
                SetChannel(channel, null);
                return;
            }
            var r = new Vector4[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                r[i] = new Vector4(value[i].x, value[i].y, 0f, 0f);
            }
            SetChannel(channel, r);
        }

        void CheckChannel(int channel)
        {
            if (channel < 0 || channel > 7)
            {
                throw new ArgumentException("The uv index is invalid. Must be in the range 0 to 7.");
            }
        }

        public void SetUVs(int channel, List<Vector4> uvs)
        {
            CheckChannel(channel);
            SetChannel(channel, uvs == null || uvs.Count == 0 ? null : uvs.ToArray());
        }

        // All submeshes' triangles, each with its base vertex added; setting them makes one submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int s = 0; s < m_SubMeshes.Length; s++)
                {
                    all.AddRange(GetTriangles(s));
                }
                return all.ToArray();
            }
            // No checks here, so any indices are stored. Unity refuses, with an error, indices
            // that reach past vertexCount and an index count that is not a multiple of three.
            set
            {
                m_SubMeshes = new[] { Copy(value) };
                m_BaseVertex = new[] { 0 };
                RecalculateBounds();
            }
        }

        bool CheckSubMesh(int submesh, string what)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length)
            {
                Debug.LogError(what + ": submesh index " + submesh + " is out of bounds (subMeshCount " + m_SubMeshes.Length + ").");
                return false;
            }
            return true;
        }

        public int[] GetTriangles(int submesh) => GetIndices(submesh);

        public int[] GetIndices(int submesh)
        {
            if (!CheckSubMesh(submesh, "GetIndices"))
            {
                return new int[0];
            }
            int[] r = (int[])m_SubMeshes[submesh].Clone();
            int b = m_BaseVertex[submesh];
            if (b != 0)
            {
                for (int i = 0; i < r.Length; i++)
                {
                    r[i] += b;
                }
            }
            return r;
        }

        public uint GetIndexCount(int submesh) => CheckSubMesh(submesh, "GetIndexCount") ? (uint)m_SubMeshes[submesh].Length : 0u;

        // Submeshes lie one after another in the index buffer.
        public uint GetIndexStart(int submesh)
        {
            if (!CheckSubMesh(submesh, "GetIndexStart"))
            {
                return 0u;
            }
            uint start = 0;
            for (int s = 0; s < submesh; s++)
            {
                start += (uint)m_SubMeshes[s].Length;
            }
            return start;
        }

        public uint GetBaseVertex(int submesh) => CheckSubMesh(submesh, "GetBaseVertex") ? (uint)m_BaseVertex[submesh] : 0u;

        /// <summary>
        /// keepVertexLayout is ignored, and every channel is emptied either way; in Unity, true
        /// keeps the mesh's vertex attribute layout.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = s_NoV3;
            m_Normals = s_NoV3;
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            m_BoneWeights = new BoneWeight[0];
            m_UVs = new Vector4[8][];
            m_SubMeshes = new[] { new int[0] };
            m_BaseVertex = new[] { 0 };
            m_Bounds = default;
        }

        /// <summary>
        /// Does nothing, since this stub never holds blend shapes; Unity removes the mesh's blend
        /// shapes.
        /// </summary>
        public void ClearBlendShapes()
        {
        }

        /// <summary>
        /// Empty here: Unity uploads the mesh to the GPU and, when markNoLongerReadable is true,
        /// frees the CPU copy so the mesh can no longer be read. Here the data stays readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = default;
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = min;
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Per-vertex sum of the adjacent faces' unnormalised normals (so weighted by area), then normalised.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_SubMeshes.Length; s++)
            {
                int[] t = GetIndices(s);
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int a = t[i], b = t[i + 1], c = t[i + 2];
                    if (!InRange(a) || !InRange(b) || !InRange(c))
                    {
                        continue;
                    }
                    Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += f;
                    n[b] += f;
                    n[c] += f;
                }
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            m_Normals = n;
        }

        bool InRange(int i) => i >= 0 && i < m_Vertices.Length;

        // Tangents from uv0 (Lengyel's method), made orthogonal to the normals; w is the handedness.
        public void RecalculateTangents()
        {
            int count = m_Vertices.Length;
            Vector4[] uv = m_UVs[0];
            var tan1 = new Vector3[count];
            var tan2 = new Vector3[count];
            if (uv != null && uv.Length == count)
            {
                for (int s = 0; s < m_SubMeshes.Length; s++)
                {
                    int[] t = GetIndices(s);
                    for (int i = 0; i + 2 < t.Length; i += 3)
                    {
                        int a = t[i], b = t[i + 1], c = t[i + 2];
                        if (!InRange(a) || !InRange(b) || !InRange(c))
                        {
                            continue;
                        }
                        Vector3 e1 = m_Vertices[b] - m_Vertices[a];
                        Vector3 e2 = m_Vertices[c] - m_Vertices[a];
                        float s1 = uv[b].x - uv[a].x, s2 = uv[c].x - uv[a].x;
                        float t1 = uv[b].y - uv[a].y, t2 = uv[c].y - uv[a].y;
                        float d = s1 * t2 - s2 * t1;
                        if (Math.Abs(d) < 1e-12f)
                        {
                            continue;
                        }
                        float r = 1f / d;
                        Vector3 sdir = (e1 * t2 - e2 * t1) * r;
                        Vector3 tdir = (e2 * s1 - e1 * s2) * r;
                        tan1[a] += sdir; tan1[b] += sdir; tan1[c] += sdir;
                        tan2[a] += tdir; tan2[b] += tdir; tan2[c] += tdir;
                    }
                }
            }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 n = i < m_Normals.Length ? m_Normals[i] : Vector3.up;
                Vector3 t = tan1[i] - n * Vector3.Dot(n, tan1[i]);
                if (t.sqrMagnitude < 1e-12f)
                {
                    // No usable uv gradient: any direction perpendicular to the normal.
                    t = Vector3.Cross(n, Math.Abs(n.x) < 0.9f ? Vector3.right : Vector3.up);
                }
                t = t.normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_Tangents = result;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tans = new List<Vector4>();
            var cols = new List<Color>();
            var weights = new List<BoneWeight>();
            var uvs = new List<Vector4>[8];
            bool hasN = false, hasT = false, hasC = false, hasW = false;
            var hasUV = new bool[8];
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null)
                {
                    continue;
                }
                hasN |= ci.mesh.m_Normals.Length > 0;
                hasT |= ci.mesh.m_Tangents.Length > 0;
                hasC |= ci.mesh.m_Colors.Length > 0;
                hasW |= ci.mesh.m_BoneWeights.Length > 0;
                for (int c = 0; c < 8; c++)
                {
                    hasUV[c] |= ci.mesh.m_UVs[c] != null;
                }
            }
            var subs = new List<int[]>();
            var merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null)
                {
                    continue;
                }
                int baseIndex = verts.Count;
                int n = m.m_Vertices.Length;
                Matrix4x4 mat = ci.transform;
                Matrix4x4 normalMat = useMatrices ? mat.inverse.transpose : Matrix4x4.identity;
                for (int i = 0; i < n; i++)
                {
                    verts.Add(useMatrices ? mat.MultiplyPoint3x4(m.m_Vertices[i]) : m.m_Vertices[i]);
                    if (hasN)
                    {
                        Vector3 nv = i < m.m_Normals.Length ? m.m_Normals[i] : Vector3.zero;
                        norms.Add(useMatrices ? normalMat.MultiplyVector(nv).normalized : nv);
                    }
                    if (hasT)
                    {
                        Vector4 tv = i < m.m_Tangents.Length ? m.m_Tangents[i] : default;
                        Vector3 td = useMatrices ? mat.MultiplyVector(tv).normalized : (Vector3)tv;
                        tans.Add(new Vector4(td.x, td.y, td.z, tv.w));
                    }
                    if (hasC)
                    {
                        cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                    }
                    if (hasW)
                    {
                        weights.Add(i < m.m_BoneWeights.Length ? m.m_BoneWeights[i] : default);
                    }
                    for (int c = 0; c < 8; c++)
                    {
                        if (hasUV[c])
                        {
                            uvs[c] ??= new List<Vector4>();
                            Vector4[] src = m.m_UVs[c];
                            uvs[c].Add(src != null && i < src.Length ? src[i] : default);
                        }
                    }
                }
                int[] idx = ci.subMeshIndex >= 0 && ci.subMeshIndex < m.m_SubMeshes.Length ? m.GetIndices(ci.subMeshIndex) : new int[0];
                for (int i = 0; i < idx.Length; i++)
                {
                    idx[i] += baseIndex;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(idx);
                }
                else
                {
                    subs.Add(idx);
                }
            }
            if (mergeSubMeshes)
            {
                subs.Add(merged.ToArray());
            }
            Clear();
            m_Vertices = verts.ToArray();
            m_Normals = norms.ToArray();
            m_Tangents = tans.ToArray();
            m_Colors = cols.ToArray();
            m_BoneWeights = weights.ToArray();
            for (int c = 0; c < 8; c++)
            {
                m_UVs[c] = uvs[c]?.ToArray();
            }
            if (verts.Count > 65535)
            {
                indexFormat = IndexFormat.UInt32;
            }
            m_SubMeshes = subs.Count > 0 ? subs.ToArray() : new[] { new int[0] };
            m_BaseVertex = new int[m_SubMeshes.Length];
            RecalculateBounds();
        }

        // Copies everything from another mesh; without its bone weights and bind poses when baking.
        internal void CopyFrom(Mesh src, bool skinData)
        {
            m_Vertices = src.m_Vertices;
            m_Normals = src.m_Normals;
            m_Tangents = src.m_Tangents;
            m_Colors = src.m_Colors;
            m_UVs = (Vector4[][])src.m_UVs.Clone();
            m_SubMeshes = src.m_SubMeshes;
            m_BaseVertex = src.m_BaseVertex;
            m_Bounds = src.m_Bounds;
            indexFormat = src.indexFormat;
            m_BoneWeights = skinData ? src.m_BoneWeights : new BoneWeight[0];
            m_Bindposes = skinData ? src.m_Bindposes : new Matrix4x4[0];
        }
    }
}
