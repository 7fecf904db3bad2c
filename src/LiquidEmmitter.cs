/*
 * Registers the emitter in NavGrid.LiquidEmmitters on Start, stores its x and z world scale as the
 * lake footprint and hides any renderer. Only Dynamic emitters stay enabled. Their Update sets
 * NavGrid.UpdateEmitters once after UpdateDynamic is ticked, or every frame while ConstantUpdate
 * is on.
 */
using UnityEngine;

public class LiquidEmmitter : MonoBehaviour
{
    public float EmissionPerSecond = 1;
    public int Radius = 1;
    public Color ColorClarity;
    public Transform DrainTransfer;
    public float MinimiumDrainLevel;
    public bool Dynamic;
    public bool UpdateDynamic;
    public bool ConstantUpdate;
    public bool CreateLake;
    [HideInInspector]
    public Vector2 LakeDimmensions;
    // Start is called before the first frame update
    void Start()
    {
        LakeDimmensions.x = transform.lossyScale.x;
        LakeDimmensions.y = transform.lossyScale.z;
        NavGrid.LiquidEmmitters.Add(this);
        if (!Dynamic)
        {
            this.enabled = false;
        }
        if (this.GetComponent<Renderer>() != null)
        {
            GetComponent<Renderer>().enabled = false;
        }
    }

    void OnDrawGizmos()
    {
        if (CreateLake)
        {
            Gizmos.color = new Color(0, .2f, .6f, .4f);
            // Box centered 50 below the transform and 100 tall, so its top sits at the emitter's
            // height.
            Gizmos.DrawCube(transform.position + Vector3.down * 50, new Vector3(transform.lossyScale.x, 100, transform.lossyScale.z));
        }
    }

    private void Update()
    {
        if(UpdateDynamic||ConstantUpdate)
        {
            UpdateDynamic = false;
            NavGrid.UpdateEmitters = true;
        }
    }
}
