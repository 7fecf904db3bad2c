// Plain stand-in for the Unity engine: Graphics (draws counted, texture copies), the per-frame GFX step (readbacks), RenderSettings, QualitySettings, SystemInfo, Light, ReflectionProbe, Sprite.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        // Draw calls of DrawMeshInstancedIndirect since the last reset.
        public static int DrawMeshInstancedIndirectCount { get; private set; }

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
            DrawMeshInstancedIndirectCount++;
        }

        // Copies the texels when the sizes match; Unity refuses other copies of this form.
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null)
            {
                throw new ArgumentNullException(src == null ? nameof(src) : nameof(dst));
            }
            if (src.width != dst.width || src.height != dst.height)
            {
                Debug.LogError("Graphics.CopyTexture called with mismatching texture sizes (src " + src.width + "x" + src.height + " dst " + dst.width + "x" + dst.height + ")");
                return;
            }
            dst.CopyTexelsFrom(src);
        }

        internal static void ResetCounters()
        {
            DrawMeshInstancedIndirectCount = 0;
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

        internal static void Reset()
        {
            skybox = null;
            ambientSkyColor = default;
            ambientEquatorColor = default;
            ambientGroundColor = default;
        }
    }

    public static class QualitySettings
    {
        // Unity's default project has six levels, Very Low (0) to Ultra (5).
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static float lodBias { get; set; } = 1f;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
        }

        internal static void Reset()
        {
            lodBias = 1f;
        }
    }

    public static class SystemInfo
    {
        // A plain machine: a 4 GB graphics card.
        public static int graphicsMemorySize => 4096;
    }

    public sealed class Light : Behaviour
    {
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

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }
            return new Sprite { texture = texture, name = texture.name };
        }
    }
}
