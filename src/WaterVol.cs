/*
 * Start widens the mesh bounds so culling keeps it drawn; Update moves the object under the main
 * camera's x and z at height zero once the camera has gone more than 20 units horizontally, or 250
 * with LargeWater, since the last move.
 */
using UnityEngine;

public class WaterVol : MonoBehaviour
{
    private Vector3 pos;
    private Vector2 lastcam;
    private Vector2 newcam;
    public bool LargeWater;

    float dst;
    private void Start()
    {
        GetComponent<MeshFilter>().mesh.bounds = new Bounds(new Vector3(0,0,0), new Vector3(9999, 9999, 9999));
        if (LargeWater)
        {
            dst = 250f;
        }
        else
        {
            dst = 20f;
        }

    }

    void Update()
    {
        newcam.x = Camera.main.transform.position.x;
        newcam.y = Camera.main.transform.position.z;
        if (Vector2.Distance(newcam, lastcam) > dst)
        {

            lastcam = newcam;
            pos = Camera.main.transform.position;
            pos.y = 0;
            transform.position = pos;
        }
    }
}
