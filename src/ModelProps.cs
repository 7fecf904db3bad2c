using UnityEngine;

// Edit-mode companion of VertexEdit: when VertexEdit has moved vertices of the shared mesh it sets
// UpdateVertNow, and the mesh's bounds are recalculated once.
[ExecuteInEditMode]
public class ModelProps : MonoBehaviour
{
    public bool UpdateVertNow;

    private void Update()
    {
        if (UpdateVertNow)
        {
            UpdateVertNow = false;
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter && filter.sharedMesh)
            {
                filter.sharedMesh.RecalculateBounds();
            }
        }
    }
}
