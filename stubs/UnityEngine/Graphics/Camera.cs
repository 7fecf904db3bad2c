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

        // Render calls on this camera, for the host and tests.
        [field: NonSerialized] public int renderCount { get; private set; }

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
        }

        // No scene is drawn: the target texture is cleared to backgroundColor (Skybox too, as no sky is drawn).
        public void Render()
        {
            renderCount++;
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

        Vector3 CameraToWorld(Vector3 c) => transform.position + transform.rotation * c;

        public Vector3 ViewportToWorldPoint(Vector3 position) => CameraToWorld(ViewportToCamera(position));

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
