// Plain stand-in for the Unity engine: Graphics (draws counted, texture copies), the per-frame GFX step (readbacks), RenderSettings, QualitySettings, SystemInfo, Light, ReflectionProbe, Sprite.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        // Draw calls of every kind, and those of DrawMeshInstancedIndirect, since the last reset.
        public static int DrawCount { get; private set; }
        public static int DrawMeshInstancedIndirectCount { get; private set; }
        public static int CopyTextureCount { get; private set; }

        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs,
            int argsOffset = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On,
            bool receiveShadows = true, int layer = 0, Camera camera = null)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }
            if (material == null)
            {
                throw new ArgumentNullException(nameof(material));
            }
            if (bufferWithArgs == null)
            {
                throw new ArgumentNullException(nameof(bufferWithArgs));
            }
            DrawCount++;
            DrawMeshInstancedIndirectCount++;
        }

        // Copies the texels when the sizes match; Unity refuses other copies of this form.
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null)
            {
                throw new ArgumentNullException(src == null ? nameof(src) : nameof(dst));
            }
            CopyTextureCount++;
            if (src.width != dst.width || src.height != dst.height)
            {
                Debug.LogError("Graphics.CopyTexture called with mismatching texture sizes (src " + src.width + "x" + src.height + " dst " + dst.width + "x" + dst.height + ")");
                return;
            }
            dst.CopyTexelsFrom(src);
        }

        internal static void ResetCounters()
        {
            DrawCount = 0;
            DrawMeshInstancedIndirectCount = 0;
            CopyTextureCount = 0;
        }
    }

    // The GFX part of a frame: the core calls BeginFrame at each frame's start and Reset with EngineHost.Reset.
    internal static class GfxFrame
    {
        internal static void BeginFrame()
        {
            AsyncGPUReadback.Pump();
        }

        internal static void Reset()
        {
            AsyncGPUReadback.Reset();
            Shader.ResetGlobals();
            Graphics.ResetCounters();
            ComputeShader.ResetTotal();
            Camera.ResetTotal();
            RenderTexture.active = null;
            RenderSettings.Reset();
            QualitySettings.Reset();
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }

        internal static void Reset()
        {
            skybox = null;
            ambientSkyColor = default;
            ambientEquatorColor = default;
            ambientGroundColor = default;
            fog = false;
            fogColor = default;
            fogDensity = 0f;
        }
    }

    public static class QualitySettings
    {
        static int s_Level = 5;

        // Unity's default project has six levels, Very Low (0) to Ultra (5).
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static float lodBias { get; set; } = 1f;

        public static int GetQualityLevel() => s_Level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            s_Level = Math.Clamp(index, 0, names.Length - 1);
        }

        internal static void Reset()
        {
            s_Level = 5;
            lodBias = 1f;
        }
    }

    public static class SystemInfo
    {
        // A plain machine: a 4 GB graphics card.
        public static int graphicsMemorySize => 4096;
        public static bool supportsComputeShaders => true;
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Directional;
        public Color color = Color.white;
        public float intensity = 1f;
        public LightShadows shadows = LightShadows.None;
    }

    public sealed class ReflectionProbe : Behaviour
    {
    }

    public sealed class Sprite : Object
    {
        Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }
            // The pivot is given as a fraction of the rect; Sprite.pivot is in pixels.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }
}
