// Plain stand-in for the Unity engine: Renderer, MeshRenderer, SkinnedMeshRenderer (BakeMesh copies, no skinning), MeshFilter and Cloth.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        // The instances this renderer made for .material/.materials; a clone makes its own on first use, as in Unity.
        [NonSerialized] Material[] m_Owned;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => SetSlot(0, value, false);
        }

        public Material material
        {
            get => m_Materials.Length > 0 ? Instanced(0) : null;
            set => SetSlot(0, value, true);
        }

        public Material[] materials
        {
            get
            {
                var r = new Material[m_Materials.Length];
                for (int i = 0; i < r.Length; i++)
                {
                    r[i] = Instanced(i);
                }
                return r;
            }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_Owned = (Material[])m_Materials.Clone();
            }
        }

        void SetSlot(int i, Material m, bool owned)
        {
            if (m_Materials.Length <= i)
            {
                Array.Resize(ref m_Materials, i + 1);
            }
            m_Materials = (Material[])m_Materials.Clone();
            m_Materials[i] = m;
            if (owned)
            {
                OwnedSlots()[i] = m;
            }
        }

        Material[] OwnedSlots()
        {
            if (m_Owned == null || m_Owned.Length < m_Materials.Length)
            {
                var o = new Material[m_Materials.Length];
                if (m_Owned != null)
                {
                    Array.Copy(m_Owned, o, m_Owned.Length);
                }
                m_Owned = o;
            }
            return m_Owned;
        }

        Material Instanced(int i)
        {
            Material shared = m_Materials[i];
            if (shared == null)
            {
                return null;
            }
            Material[] owned = OwnedSlots();
            if (!ReferenceEquals(owned[i], shared))
            {
                var inst = new Material(shared) { name = shared.name + " (Instance)" };
                m_Materials = (Material[])m_Materials.Clone();
                m_Materials[i] = inst;
                owned[i] = inst;
            }
            return m_Materials[i];
        }

        internal virtual Bounds LocalBounds(out Transform space)
        {
            space = transform;
            return default;
        }

        // The local bounds carried through the transform to a world-space box.
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds(out Transform space);
                return WorldBounds(local, space.localToWorldMatrix);
            }
        }

        internal static Bounds WorldBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0f, 0f));
            Vector3 ay = m.MultiplyVector(new Vector3(0f, e.y, 0f));
            Vector3 az = m.MultiplyVector(new Vector3(0f, 0f, e.z));
            var ext = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(c, ext * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds(out Transform space)
        {
            space = transform;
            MeshFilter f = GetComponent<MeshFilter>();
            return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh m_Mesh;
        Transform[] m_Bones = new Transform[0];
        Bounds m_LocalBounds;
        bool m_HasLocalBounds;

        public Transform rootBone;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        public Transform[] bones
        {
            get => (Transform[])m_Bones.Clone();
            set => m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone();
        }

        // Until set, the shared mesh's bounds.
        public Bounds localBounds
        {
            get => m_HasLocalBounds || m_Mesh == null ? m_LocalBounds : m_Mesh.bounds;
            set
            {
                m_LocalBounds = value;
                m_HasLocalBounds = true;
            }
        }

        internal override Bounds LocalBounds(out Transform space)
        {
            space = rootBone != null ? rootBone : transform;
            return localBounds;
        }

        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }
            if (m_Mesh == null)
            {
                mesh.Clear();
                return;
            }
            mesh.CopyFrom(m_Mesh, false);
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        // The instance .mesh made; a clone makes its own on first use, as in Unity.
        [NonSerialized] Mesh m_Owned;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null || !ReferenceEquals(m_Mesh, m_Owned))
                {
                    // With no mesh a new one is made, as in Unity.
                    var inst = new Mesh();
                    if (m_Mesh != null)
                    {
                        inst.CopyFrom(m_Mesh, true);
                        inst.name = m_Mesh.name + " Instance";
                    }
                    m_Mesh = inst;
                    m_Owned = inst;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_Owned = value;
            }
        }
    }

    /// <summary>
    /// Cloth has no members here, whereas Unity's Cloth carries the cloth simulation's settings and
    /// vertex data.
    /// </summary>
    public sealed class Cloth : Component
    {
    }
}
