using UnityEngine;

public class TimeOfDayUEBStwo : MonoBehaviour
{
    public bool SetToNight = false;
    public Material NightMat;

    public BGUEBSLight Sun;
    public UEBSTwoLighting Lighting;
    public ReflectionProbe reflectionprobe;

    public Color SunCol;
    public Color SkyTop;
    public Color SkyHorz;
    public Color Ground;

    /// <summary>
    /// Applies once at start only; toggling SetToNight later has no effect. Ambient colours are
    /// the sky-top, horizon and ground colours scaled to 60%, and fog is 80% of the horizon colour.
    /// </summary>
    private void Start()
    {
        if (SetToNight)
        {
            RenderSettings.skybox = NightMat;
            RenderSettings.ambientGroundColor = Ground * 0.6f;
            RenderSettings.ambientEquatorColor = SkyHorz * 0.6f;
            RenderSettings.ambientSkyColor = SkyTop * 0.6f;

            if (Sun)
            {
                Sun.color = SunCol;
            }

            if (Lighting)
            {
                Lighting.FogColor = SkyHorz * 0.8f;
            }
        }
    }
}
