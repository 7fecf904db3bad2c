using UnityEngine;

// On the map's terrain: publishes it as the map terrain for NavGrid's ground capture.
public class TerrainSettings : MonoBehaviour
{
    public static Terrain MapTerrain;

    private void Awake()
    {
        MapTerrain = GetComponent<Terrain>();
    }

    // Called by NavGrid once its ground capture is done. The terrain normal pass renders on the GPU,
    // which the first commit does not hold; nothing is drawn here yet.
    public void RenderTerrainNorms()
    {
    }

    private void OnDestroy()
    {
        if (MapTerrain == GetComponent<Terrain>())
        {
            MapTerrain = null;
        }
    }
}
