using System.Collections.Generic;
using UnityEngine;

// The maps the menu offers: the scene to load, the terrain's size and corner (used to place the
// armies in world space) and the preview image.
public class MapListing : MonoBehaviour
{
    [System.Serializable]
    public class Map
    {
        public string MapName;
        public string SceneName;
        public float TerrainSize;
        public Vector3 TerrainCorner;
        public Texture2D MapImage;
    }

    public List<Map> Maps = new List<Map>();
}
