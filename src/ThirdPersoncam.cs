using UnityEngine;

// Sits on the main camera and decides possession. With PossessKey it picks the living unit nearest
// to the view ray and publishes it through the statics (AiId is -1 while nobody is possessed);
// ExamplePlayer builds and tears down the controlled character from them. While possessed the unit's GPU record is copied back every frame,
// so its health and enemy distance stay current, and the free camera's own control is paused.
public class ThirdPersoncam : MonoBehaviour
{
    public static bool AiPossesed;
    public static Army.GPUAi ControledAi;
    public static Vector3 PossesedAiStartPosition;
    public static int AiId = -1;
    public static Vector3 CpuPlayerPosition;

    public KeyCode PossessKey = KeyCode.F;
    public float PossessRange = 200f;

    private FlyCam flyCam;
    private bool wasPossessed;
    private Army.GPUAi[] readOne = new Army.GPUAi[1];

    private void Start()
    {
        flyCam = GetComponent<FlyCam>();
    }

    private void Update()
    {
        if (AiPossesed)
        {
            if (Input.GetKeyDown(PossessKey) && wasPossessed)
            {
                AiPossesed = false;
            }
            else if (Army.AllAi != null && AiId >= 0 && AiId < Army.GlobalTotalAi)
            {
                Army.AllAi.GetData(readOne, 0, AiId, 1);
                ControledAi = readOne[0];
            }
        }
        else if (Input.GetKeyDown(PossessKey) && !FlyCam.Rts)
        {
            TryPossess();
        }

        if (AiPossesed != wasPossessed)
        {
            wasPossessed = AiPossesed;
            if (!AiPossesed)
            {
                AiId = -1;
            }
            if (flyCam)
            {
                flyCam.enabled = !AiPossesed;
            }
        }
    }

    // Picks the living unit closest to the camera's view ray, in front of it and within range.
    private void TryPossess()
    {
        if (Army.AllAi == null || Army.GlobalTotalAi <= 0)
        {
            return;
        }
        Army.GPUAi[] all = new Army.GPUAi[Army.GlobalTotalAi];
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
            Vector3 toUnit = new Vector3(all[i].Position.x, all[i].Height, all[i].Position.y) - origin;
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
        PossesedAiStartPosition = new Vector3(all[best].Position.x, all[best].Height, all[best].Position.y);
        CpuPlayerPosition = PossesedAiStartPosition;
        AiPossesed = true;
    }

    private void OnDestroy()
    {
        AiPossesed = false;
        ControledAi = new Army.GPUAi();
        PossesedAiStartPosition = Vector3.zero;
        AiId = -1;
        CpuPlayerPosition = Vector3.zero;
    }
}
