/*
 * Tiles and offsets a mesh's UVs in edit mode as well as play: while EditUv is set, Update
 * compares tile and offset with the last applied values and, when either moves more than 0.0001,
 * builds a new mesh copy whose UVs are the stored original's scaled by the tile, then shifted by
 * the offset. RestorOriginal reassigns the original mesh once and then clears itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UVScrollEdit : MonoBehaviour
{
    public bool EditUv = false;
    public bool RestorOriginal = false;

    public Vector2 UvTile = Vector2.one;
    public Vector2 UvOffSet;

    [HideInInspector] public Vector2 lastUvTile;
    [HideInInspector] private Vector2 LastUv;

    public Mesh originalmesh;
    public Mesh modifiedmesh;

    private void UpdateUb()
    {
        LastUv = UvOffSet;
        lastUvTile = UvTile;

        Vector2[] modifiedUVs = originalmesh.uv;
        int index = 0;
        foreach (Vector2 v in modifiedUVs)
        {
            // Component-wise, UV (0.5, 0.25) with tile (2, 4) and offset (0.1, 0) becomes (1.1,
            // 1).
            modifiedUVs[index] = v * UvTile;
            modifiedUVs[index] += UvOffSet;
            index++;
        }
        // A fresh copy is made so the shared original asset keeps its UVs; the last copy goes.
        if (modifiedmesh != null)
        {
            DestroyImmediate(modifiedmesh);
        }
        modifiedmesh = Instantiate(originalmesh);
        modifiedmesh.uv = modifiedUVs;
        gameObject.GetComponent<MeshFilter>().sharedMesh = modifiedmesh;
    }

    void Update()
    {
        if (RestorOriginal)
        {
            RestorOriginal = false;
            if (originalmesh != null)
            {
                gameObject.GetComponent<MeshFilter>().sharedMesh = originalmesh;
                modifiedmesh = null;
            }
        }

        if (EditUv)
        {
            if (originalmesh == null)
            {
                originalmesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
            }

            if (Vector3.Distance(LastUv, UvOffSet) > 0.0001f || Vector3.Distance(lastUvTile, UvTile) > 0.0001f)
            {
                UpdateUb();
            }
        }
    }
}
