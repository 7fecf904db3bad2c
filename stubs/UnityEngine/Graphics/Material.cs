// Plain stand-in for the Unity engine: Shader (named, with global properties), Material and MaterialPropertyBlock, which keep their properties.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

        Shader(string name)
        {
            this.name = name;
        }

        // Every name finds a shader in this stand-in; the same name gives the same shader.
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (!s_ByName.TryGetValue(name, out Shader s) || s == null)
            {
                s = new Shader(name);
                s_ByName[name] = s;
            }
            return s;
        }

        public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[name] = value;
        public static void SetGlobalTexture(string name, Texture value) => s_Globals[name] = value;

        internal static void ResetGlobals()
        {
            s_Globals.Clear();
            s_ByName.Clear();
        }
    }

    public class Material : Object
    {
        // Floats and ints share one store, as do colors and vectors, as in Unity.
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Matrix4x4> m_Matrices = new Dictionary<string, Matrix4x4>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        [NonSerialized] Dictionary<string, ComputeBuffer> m_Buffers = new Dictionary<string, ComputeBuffer>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Floats = new Dictionary<string, float>(mat.m_Floats);
            m_Vectors = new Dictionary<string, Vector4>(mat.m_Vectors);
            m_Matrices = new Dictionary<string, Matrix4x4>(mat.m_Matrices);
            m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
            m_Buffers = new Dictionary<string, ComputeBuffer>(mat.m_Buffers ?? new Dictionary<string, ComputeBuffer>());
        }

        // Without shader source, a property exists once something has been set under its name.
        public bool HasProperty(string name) => m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Matrices.ContainsKey(name)
            || m_Textures.ContainsKey(name) || (m_Buffers != null && m_Buffers.ContainsKey(name));

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetInt(string name, int value) => m_Floats[name] = value;
        public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
        public void SetColor(string name, Color value) => m_Vectors[name] = value;
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public void SetBuffer(string name, ComputeBuffer value) => (m_Buffers ??= new Dictionary<string, ComputeBuffer>())[name] = value;

        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float f) ? f : 0f;
        public Color GetColor(string name) => m_Vectors.TryGetValue(name, out Vector4 v) ? (Color)v : default;
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;
    }

    /// <summary>
    /// Empty in this stub, so it takes no properties at all; Unity's MaterialPropertyBlock holds
    /// per-draw property overrides set through its SetFloat, SetColor, SetTexture and similar
    /// methods.
    /// </summary>
    public sealed class MaterialPropertyBlock
    {
    }
}
