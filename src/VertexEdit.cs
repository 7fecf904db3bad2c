/*
 * Lets a mesh's vertices be dragged in the editor through small cube handles. When EditVertex is
 * on and no handles exist, Update groups vertices whose world positions lie within 0.01 of each
 * other and gives each group one child cube that records the group's vertex indices. From then on,
 * each frame it writes every handle's local position into all of its vertices and recomputes
 * normals. Turning EditVertex off destroys the handles, so the next activation rebuilds them from
 * the mesh as it now stands.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class VertexEdit : MonoBehaviour
{
    public bool EditVertex = false;
    public Mesh genmesh;
    public float VertSize = 0.05f;
    public List<Transform> cubepoints;
    public List<int> cubepointids;
    [System.Serializable]
    public class EditVert
    {
        public Transform CubeSelect;
        public List<int> cubeids;
    }

    public List<EditVert> VertsEdit;

    public ModelProps mp;

    private void Awake()
    {
        // Editing only happens outside play mode: the component disables itself when playing, and
        // Update checks the same condition again.
        if (Application.isPlaying)
        {
            enabled = false;
        }

        mp = gameObject.GetComponent<ModelProps>();
    }

    void Update()
    {
        if (EditVertex && !Application.isPlaying)
        {
            if (mp)
            {
                // This ModelProps flag is raised every frame while editing is active.
                mp.UpdateVertNow = true;
            }

            if(VertsEdit == null)
            {
                VertsEdit = new List<EditVert>();
            }


            // Handles are built only when the list is empty, so they persist across frames and
            // keep their dragged positions.
            if (VertsEdit.Count <=0)
            {
                cubepoints = new List<Transform>();
                cubepointids = new List<int>();


                VertsEdit = new List<EditVert>();
                
                if (genmesh == null)
                {
                    // Without ModelProps the shared mesh is copied and the copy assigned, so the
                    // asset itself is untouched; with ModelProps the shared mesh is edited
                    // directly.
                    if (mp == null)
                    {
                        genmesh = Instantiate(gameObject.GetComponent<MeshFilter>().sharedMesh);
                        gameObject.GetComponent<MeshFilter>().mesh = genmesh;
                    }
                    else
                    {
                        genmesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
                    }

                }

                // newVerts holds each handle's world position, index for index with VertsEdit,
                // which the search below relies on; the first vertex always starts a handle.
                List<Vector3> newVerts = new List<Vector3>();
                for (int i = 0; i < genmesh.vertexCount; i++)
                {
                    if (newVerts.Count <= 0)
                    {
                        newVerts.Add(transform.TransformPoint(genmesh.vertices[i]));
                        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        cube.transform.localScale = new Vector3(VertSize, VertSize, VertSize);
                        cube.transform.position = transform.TransformPoint(genmesh.vertices[i]);
                        // Setting the parent keeps the world position, so the cube's localPosition
                        // equals the vertex's local position and writing it back leaves the mesh
                        // unchanged until the handle moves.
                        cube.transform.parent = this.transform;

                        EditVert editv = new EditVert();
                        editv.CubeSelect = cube.transform;
                        editv.cubeids = new List<int>();
                        editv.cubeids.Add(i);
                        VertsEdit.Add(editv);
                    }
                    else
                    {
                        bool contains = false;
                        for (int x = 0; x < VertsEdit.Count; x++)
                        {
                            // Vertices at the same spot share one handle, so moving it keeps split
                            // faces joined; a hard-edged cube with 24 vertices on 8 corners gets 8
                            // handles of 3 indices each.
                            if (Vector3.Distance(newVerts[x], transform.TransformPoint(genmesh.vertices[i])) < 0.01f)
                            {
                                contains = true;
                                VertsEdit[x].cubeids.Add(i);
                                break;
                            }
                        }

                        if (!contains)
                        {
                            newVerts.Add(transform.TransformPoint(genmesh.vertices[i]));
                            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                            cube.transform.localScale = new Vector3(VertSize, VertSize, VertSize);
                            cube.transform.position = transform.TransformPoint(genmesh.vertices[i]);
                            cube.transform.parent = this.transform;

                            EditVert editv = new EditVert();
                            editv.CubeSelect = cube.transform;
                            editv.cubeids = new List<int>();
                            editv.cubeids.Add(i);
                            VertsEdit.Add(editv);
                        }
                    }
                }
            }

            if (VertsEdit != null)
            {
                Vector3[] NewVector = new Vector3[genmesh.vertices.Length];
                for (int i = 0; i < NewVector.Length; i++)
                {
                    NewVector[i] = genmesh.vertices[i];
                }

                for (int s = 0; s < VertsEdit.Count; s++)
                {
                    // A handle deleted in the editor leaves its vertices where they are.
                    if (VertsEdit[s].CubeSelect == null)
                    {
                        continue;
                    }
                    for (int i = 0; i < VertsEdit[s].cubeids.Count; i++)
                    {
                        // Handles are children of this transform, so their local positions are
                        // already in the mesh's vertex space.
                        NewVector[VertsEdit[s].cubeids[i]] = VertsEdit[s].CubeSelect.localPosition;
                    }
                }

                genmesh.vertices = NewVector;
                // Normals are recomputed because moved vertices change face orientation.
                genmesh.RecalculateNormals();
            }
        }
        else
        {
            // Turning EditVertex off destroys every handle still there and empties the list.
            if (VertsEdit != null)
            {
                for (int i = 0; i < VertsEdit.Count; i++)
                {
                    if (VertsEdit[i].CubeSelect != null)
                    {
                        DestroyImmediate(VertsEdit[i].CubeSelect.gameObject);
                    }
                }
                VertsEdit.Clear();
            }
        }

    }
}
