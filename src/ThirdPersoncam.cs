using UnityEngine;

// Sits on the main camera and decides possession. With PossessKey it picks the living unit nearest
// to the view ray and publishes it through the statics (AiId is -1 while nobody is possessed);
// ExamplePlayer builds and tears down the controlled character from them. While possessed the
// unit's GPU record is copied back every frame, so its health and enemy distance stay current.
public class ThirdPersoncam : MonoBehaviour
{
    public static bool AiPossesed;
    public static Army.GPUAi ControledAi;
    public static Vector3 PossesedAiStartPosition;
    public static int AiId = -1;
    public static Vector3 CpuPlayerPosition;

    public KeyCode PossessKey = KeyCode.F;
    public float PossessRange = 200f;

    private Army.GPUAi[] readOne = new Army.GPUAi[1];

    private void Update()
    {
        if (AiPossesed)
        {
            if (Input.GetKeyDown(PossessKey))
            {
                AiPossesed = false;
            }
            else if (Army.AllAi != null && AiId >= 0 && AiId < Army.AllAi.count)
            {
                Army.AllAi.GetData(readOne, 0, AiId, 1);
                ControledAi = readOne[0];
            }
        }
        else
        {
            // Possession also ends from ExamplePlayer (two seconds after death).
            AiId = -1;
            if (Input.GetKeyDown(PossessKey) && !FlyCam.Rts)
            {
                TryPossess();
            }
        }
    }

    // Picks the living unit closest to the camera's view ray, in front of it and within range.
    private void TryPossess()
    {
        if (Army.AllAi == null)
        {
            return;
        }
        Army.GPUAi[] all = new Army.GPUAi[Army.AllAi.count];
        Army.AllAi.GetData(all, 0, 0, all.Length);
        Vector3 origin = transform.position;
        Vector3 forward = transform.forward;
        int best = -1;
        float bestOffRay = Mathf.Infinity;
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i].Health <= 0)
            {
                continue;
            }
            Vector3 toUnit = UnitPosition(all[i]) - origin;
            float along = Vector3.Dot(toUnit, forward);
            if (along <= 0f || toUnit.magnitude > PossessRange)
            {
                continue;
            }
            float offRay = (toUnit - forward * along).magnitude;
            if (offRay < bestOffRay)
            {
                bestOffRay = offRay;
                best = i;
            }
        }
        if (best < 0)
        {
            return;
        }
        AiId = best;
        ControledAi = all[best];
        PossesedAiStartPosition = UnitPosition(all[best]);
        AiPossesed = true;
    }

    // Height -9999 is the spawn mark: the unit has not been placed on the ground by the GPU yet, so
    // the map terrain's height is used.
    private static Vector3 UnitPosition(Army.GPUAi ai)
    {
        Vector3 position = new Vector3(ai.Position.x, ai.Height, ai.Position.y);
        if (ai.Height == -9999 && TerrainSettings.MapTerrain)
        {
            position.y = TerrainSettings.MapTerrain.SampleHeight(position) + TerrainSettings.MapTerrain.transform.position.y;
        }
        return position;
    }

    // A battle left while possessed does not start the next one possessed.
    private void OnDestroy()
    {
        AiPossesed = false;
        AiId = -1;
    }
}
