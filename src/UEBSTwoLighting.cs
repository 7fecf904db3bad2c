using UnityEngine;

// The custom lighting of a map. It publishes the camera's height above the ground (ThreadManager
// fades sounds with it), the lighting quality chosen in the menu, the fog colour, and draws the FPS
// counter when the menu's Show FPS is on.
public class UEBSTwoLighting : MonoBehaviour
{
    public static float CamHeight;
    public static int LightQuality;
    public static bool DisplayFps;

    public Color FogColor = Color.gray;

    private float fps;

    private void Awake()
    {
        LightQuality = PlayerPrefs.GetInt("shadowsgraphics", 4);
    }

    private void Update()
    {
        Camera cam = Camera.main;
        if (cam)
        {
            Vector3 position = cam.transform.position;
            RaycastHit hit;
            if (Physics.Raycast(position, Vector3.down, out hit))
            {
                CamHeight = position.y - hit.point.y;
            }
            else
            {
                CamHeight = position.y;
            }
        }
        Shader.SetGlobalVector("FogColor", new Vector4(FogColor.r, FogColor.g, FogColor.b, FogColor.a));
        if (Time.unscaledDeltaTime > 0f)
        {
            // Smoothed over about ten frames, starting from the first frame's value.
            float frameFps = 1f / Time.unscaledDeltaTime;
            fps = fps > 0f ? Mathf.Lerp(fps, frameFps, 0.1f) : frameFps;
        }
    }

    private void OnGUI()
    {
        if (DisplayFps)
        {
            GUI.Label(new Rect(Screen.width - 110, 10, 100, 30), "FPS: " + Mathf.RoundToInt(fps));
        }
    }
}
