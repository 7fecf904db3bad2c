// Plain stand-in for the Unity engine: Camera (projection math from its transform and the screen, Render clears its target texture).
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        // Unity's default background colour.
        public Color backgroundColor = new Color(49f / 255f, 77f / 255f, 121f / 255f, 5f / 255f);
        public RenderTexture targetTexture;

        [NonSerialized] Shader m_ReplacementShader;
        [NonSerialized] string m_ReplacementTag;

        // Render calls on this camera and on all cameras, for the host and tests.
        [field: NonSerialized] public int renderCount { get; private set; }
        public static int TotalRenderCount { get; private set; }

        internal static void ResetTotal() => TotalRenderCount = 0;

        // The first enabled camera in the scene tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            m_ReplacementShader = shader;
            m_ReplacementTag = replacementTag;
        }

        public void ResetReplacementShader()
        {
            m_ReplacementShader = null;
            m_ReplacementTag = null;
        }

        // No scene is drawn: the target texture is cleared to backgroundColor (Skybox too, as no sky is drawn).
        public void Render()
        {
            renderCount++;
            TotalRenderCount++;
            if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
            {
                targetTexture.Clear(backgroundColor);
            }
        }

        // Camera space here: x right, y up, z forward along the view, from the transform's position and rotation.
        Vector3 ViewportToCamera(Vector3 v)
        {
            float nx = v.x * 2f - 1f;
            float ny = v.y * 2f - 1f;
            if (orthographic)
            {
                return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, v.z);
            }
            float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(nx * t * aspect * v.z, ny * t * v.z, v.z);
        }

        Vector3 CameraToViewport(Vector3 c)
        {
            if (orthographic)
            {
                return new Vector3(c.x / (orthographicSize * aspect) * 0.5f + 0.5f, c.y / orthographicSize * 0.5f + 0.5f, c.z);
            }
            float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Math.Abs(c.z) < 1e-7f)
            {
                return new Vector3(0.5f, 0.5f, c.z);
            }
            return new Vector3(c.x / (c.z * t * aspect) * 0.5f + 0.5f, c.y / (c.z * t) * 0.5f + 0.5f, c.z);
        }

        Vector3 CameraToWorld(Vector3 c) => transform.position + transform.rotation * c;
        Vector3 WorldToCamera(Vector3 w) => Quaternion.Inverse(transform.rotation) * (w - transform.position);

        public Vector3 ViewportToWorldPoint(Vector3 position) => CameraToWorld(ViewportToCamera(position));
        public Vector3 WorldToViewportPoint(Vector3 position) => CameraToViewport(WorldToCamera(position));

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // The ray starts on the near plane, as in Unity.
        public Ray ScreenPointToRay(Vector3 position)
        {
            var v = new Vector3(position.x / pixelWidth, position.y / pixelHeight, nearClipPlane);
            Vector3 origin = ViewportToWorldPoint(v);
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }
    }
}
