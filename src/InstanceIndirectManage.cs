using UnityEngine;

// Holds the draw bounds of the indirect instanced draws: wide enough that no map is culled.
public class InstanceIndirectManage : MonoBehaviour
{
    public static Bounds bnd = new Bounds(Vector3.zero, new Vector3(100000f, 100000f, 100000f));
}
