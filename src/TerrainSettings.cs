using UnityEngine;

// On the map's terrain: publishes it as the map terrain for NavGrid's ground capture, and bakes
// the terrain's normals for the shaders once the capture is done.
public class TerrainSettings : MonoBehaviour
{
    public static Terrain MapTerrain;
    public Texture2D TerrainNormals;

    private void Awake()
    {
        MapTerrain = GetComponent<Terrain>();
    }

    // One pixel per heightmap sample, the normal's xyz mapped to 0..1.
    public void RenderTerrainNorms()
    {
        TerrainData data = MapTerrain.terrainData;
        int res = data.heightmapResolution;
        TerrainNormals = new Texture2D(res, res);
        for (int y = 0; y < res; y++)
        {
            for (int x = 0; x < res; x++)
            {
                Vector3 n = data.GetInterpolatedNormal(x / (res - 1f), y / (res - 1f));
                TerrainNormals.SetPixel(x, y, new Color(n.x * 0.5f + 0.5f, n.y * 0.5f + 0.5f, n.z * 0.5f + 0.5f, 1));
            }
        }
        TerrainNormals.Apply();
        Shader.SetGlobalTexture("TerrainNormals", TerrainNormals);
    }
}
