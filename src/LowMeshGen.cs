/*
 * Runs in the editor as well as in play mode. Ticking GenerateLow swaps the SkinnedMeshRenderer's
 * mesh for a copy of its current mesh whose triangles, vertices, bone weights, normals and UVs
 * come from LowPoly, and stores the previous mesh in BackUp. Ticking Restore puts BackUp back on
 * the renderer. Both flags clear themselves inside the same Update, so each works as a one-shot
 * button.
 */
using UnityEngine;
[ExecuteInEditMode]
public class LowMeshGen : MonoBehaviour
{

    public Mesh LowPoly;
    public bool GenerateLow;
    public bool Restore;
    public Mesh Generated;
    public Mesh BackUp;

    void Update()
    {


        if (GenerateLow)
        {
            SkinnedMeshRenderer skinMesh = gameObject.GetComponent<SkinnedMeshRenderer>();
            // Putting BackUp back first means a repeated generation copies from the original mesh
            // rather than from an earlier generated one.
            if (BackUp != null)
            {
                skinMesh.sharedMesh = BackUp;
            }
            GenerateLow = false;
            // The renderer holds the backup again, so the last generated mesh is no longer used.
            if (Generated != null)
            {
                DestroyImmediate(Generated);
            }
            Generated = new Mesh();
            // Instantiate copies the current mesh, so settings such as bind poses carry over,
            // while the geometry arrays are replaced from LowPoly below.
            Generated = Instantiate(skinMesh.sharedMesh) as Mesh;
            Debug.Log("IN:    Tris = " + Generated.triangles.Length + " verts = " + Generated.vertices.Length + " norms = " + Generated.normals.Length + " bones = " + Generated.boneWeights.Length);
            BackUp = skinMesh.sharedMesh;
            //copy triangles
            Generated.triangles = new int[LowPoly.triangles.Length];
            Generated.triangles = LowPoly.triangles;
            //copy vert
            Generated.vertices = new Vector3[LowPoly.vertexCount];
            Generated.vertices = LowPoly.vertices;
            //copy bone to small
            Generated.boneWeights = LowPoly.boneWeights;
            //copy normals also
            Generated.normals = LowPoly.normals;
            //and uvs
            Generated.uv = LowPoly.uv;
            Debug.Log("OUT:    Tris = " + Generated.triangles.Length + " verts = " + Generated.vertices.Length + " norms = " + Generated.normals.Length + " bones = " + Generated.boneWeights.Length);

            skinMesh.sharedMesh = Generated;
        }
        if (Restore)
        {
            Restore = false;
            SkinnedMeshRenderer skinMesh = gameObject.GetComponent<SkinnedMeshRenderer>();
            skinMesh.sharedMesh = BackUp;
        }
    }
}
