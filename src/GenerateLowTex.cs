/*
 * In play mode, Awake moves the parent's parent to a random spot far below, or moves this object
 * if there is no such parent. A temporary orthographic camera then captures four yaws under each
 * of four replacement shaders, and CreateTwoD copies every 128x128 capture into one quarter of the
 * 512x128 strips tx, mt, nrm and cols. Afterwards it projects mesh UVs onto the first quarter and
 * can fatten the mesh. It also assigns the strips to the renderer's material and the optional
 * Billboard, then cleans up. The done flag limits this to one bake.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

[ExecuteInEditMode]

public class GenerateLowTex : MonoBehaviour
{
    /// <summary>
    /// Added to the camera's orthographic size up to three times, once per axis check; see the
    /// trace at the size calculation.
    /// </summary>
    public float BoundingAdd;
    public float LowPolyFatness;
    public Camera cam;
    public Texture2D tx;
    public Texture2D mt;
    public Texture2D cols;
    public Texture2D nrm;
    public Texture2D nrmtesst;
    RenderTexture rtex;
    public Shader shad;
    public Shader shad2;
    public Shader shad3;
    public Shader shad4;
    public int test;
    /// <summary>
    /// When true, mesh UVs, normals and vertices are left alone and the renderer's main texture
    /// isn't replaced, but the other three strips are still assigned.
    /// </summary>
    public bool BillboardOnly;
    public SkinnedMeshRenderer Billboard;
    /// <summary>
    /// Extra renderers whose meshes get the same planar UV projection and the main renderer's
    /// material; only processed when BillboardOnly is false.
    /// </summary>
    public SkinnedMeshRenderer[] CreatePlanUvs;
    [HideInInspector]
    public bool done;
    void Awake()
    {
        if (Application.isPlaying && Billboard != null)
        {
            Material TestMat = Billboard.GetComponent<SkinnedMeshRenderer>().material;
        }
        if (!done)
        {
            
            
            
            if (Billboard != null)
                Billboard.enabled = false;
            if (nrmtesst != null)
            {

                // Copies the assigned texture's pixels into a fresh texture of the same size that
                // replaces the field; needs a readable texture with at least 11 pixels for the
                // logged sample.
                Color[] pix = nrmtesst.GetPixels();
                Debug.Log(pix[10]);
                int height = nrmtesst.height;
                int width = nrmtesst.width;
                nrmtesst = new Texture2D(width, height);
                nrmtesst.SetPixels(pix);
            }
            
            shad = Shader.Find("Unlit/JustTexture");
            shad2 = Shader.Find("Unlit/JustSpec");
            shad3 = Shader.Find("Unlit/JustNormal");
            shad4 = Shader.Find("Unlit/JustColors");
            if (Application.isPlaying)
            {
                done = true;

                // Needs a parent. The grandparent, or this transform if there is none, is what
                // gets moved and rotated for every capture.
                Transform par = transform.parent;
                par = par.parent;
                if (par == null)
                    par = this.transform;
                // Puts the rig at a random point with x and z in 0..1000 and y between -200 and
                // -1200, away from the rest of the scene while rendering.
                par.position = new Vector3(Random.value * 1000, Random.value * -1000 - 200, Random.value * 1000);
                Debug.Log("World position is: " + transform.position+" object "+par.name);

                SkinnedMeshRenderer rend = gameObject.GetComponent<SkinnedMeshRenderer>();

                GameObject cm = new GameObject("cm");
                cam = cm.AddComponent<Camera>();
                // The camera starts at the parent's position looking back along its forward axis,
                // and is moved out and up once the size is known.
                cam.transform.position = transform.parent.position;
                cam.transform.forward = -transform.parent.forward;
                Vector3 bound = rend.bounds.extents;
                cam.orthographicSize = 0.01f;
                
                
                cam.orthographic = true;


                // Size grows through the three extents. Example: extents (0.5, 1, 0.3) with
                // BoundingAdd 0.1 give 0.6, then max(1, 0.6) + 0.1 = 1.1, then max(0.3, 1.1) + 0.1
                // = 1.2.
                cam.orthographicSize = Mathf.Max(bound.x, cam.orthographicSize)+ BoundingAdd;
                cam.orthographicSize = Mathf.Max(bound.y, cam.orthographicSize) + BoundingAdd;
                cam.orthographicSize = Mathf.Max(bound.z, cam.orthographicSize) + BoundingAdd;
               
                // Two units in front of the parent, then raised by the half-height so the bottom
                // edge of the frame lines up with the parent's height; the far plane of 10 bounds
                // what is captured.
                cam.transform.position += transform.parent.forward * 2;
                cam.transform.position += Vector3.up * cam.orthographicSize;
                cam.farClipPlane = 10.0f;
                cam.nearClipPlane = 0.01f;

                // Puts this object on a random layer from 20 up to 30; the culling mask set below
                // leaves out exactly that layer.
                gameObject.layer = (int)(20 + Random.value*10);
                cam.enabled = false;

                tx = new Texture2D(512, 128, TextureFormat.ARGB32, true);//512, 128
                mt = new Texture2D(512, 128, TextureFormat.ARGB32, true);//512, 128
                nrm = new Texture2D(512, 128, TextureFormat.ARGB32, true);//512, 128
                cols = new Texture2D(512, 128, TextureFormat.ARGB32, true);//512, 128
                //order of camera positions are right=0,back=1,left=2,forward=3
                rtex = new RenderTexture(128, 128, 1);
                cam.targetTexture = rtex;
                // Albedo captures clear to BackgroundCol with alpha forced to 0, so uncovered
                // pixels stay transparent whatever color is set in the inspector.
                BackgroundCol.a = 0;
                cam.backgroundColor = BackgroundCol;
                cam.clearFlags = CameraClearFlags.SolidColor;
                shad = Shader.Find("Unlit/JustTexture");
                cam.SetReplacementShader(shad, "RenderType");
                cam.cullingMask = ~(1 << gameObject.layer);
                Transform gameobj = par;
                // Each pass renders at four yaws of the moved transform, keeping its x and z
                // angles, and ends by setting yaw back to 0. The first capture of this pass uses
                // whatever yaw the transform already had; later passes start from the 0 left by
                // the previous one.
                cam.Render();
                CreateTwoD(rtex, tx, 0);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 90, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, tx, 1);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 180, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, tx, 2);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, -90, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, tx, 3);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 0, gameobj.eulerAngles.z);

                shad = Shader.Find("Unlit/JustSpec");
                cam.SetReplacementShader(shad, "RenderType");
                cam.backgroundColor = Color.black;
                cam.Render();
                CreateTwoD(rtex, mt, 0);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 90, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, mt, 1);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 180, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, mt, 2);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, -90, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, mt, 3);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 0, gameobj.eulerAngles.z);

                shad = Shader.Find("Unlit/JustNormal");
                // Global shader value set before the normal pass. The background (0.5, 0.5, 1)
                // decodes to the vector (0, 0, 1) under the usual 0..1 to -1..1 normal mapping.
                Shader.SetGlobalFloat("bginvertnorm", 0);
                cam.SetReplacementShader(shad, "RenderType");
                cam.backgroundColor = new Color(0.5f, 0.5f, 1f,0f);
                cam.Render();
                CreateTwoD(rtex, nrm, 0);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 90, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, nrm, 1);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 180, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, nrm, 2);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, -90, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, nrm, 3);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 0, gameobj.eulerAngles.z);

                shad = Shader.Find("Unlit/JustColors");
                cam.SetReplacementShader(shad, "RenderType");
                cam.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0);
                cam.Render();
                CreateTwoD(rtex, cols, 0);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 90, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, cols, 1);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 180, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, cols, 2);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, -90, gameobj.eulerAngles.z);
                cam.Render();
                CreateTwoD(rtex, cols, 3);
                gameobj.eulerAngles = new Vector3(gameobj.eulerAngles.x, 0, gameobj.eulerAngles.z);


                Matrix4x4 wt = transform.localToWorldMatrix;
                Mesh bakedMesh = new Mesh();
                // BakeMesh gives the current posed vertices, which are indexed by the shared
                // mesh's UV count below, so both must have the same vertex count.
                rend.BakeMesh(bakedMesh);
                Vector3[] vert = bakedMesh.vertices;
                Vector3 forwards = cam.transform.forward;
                Vector3 fw = cam.transform.up;
                Vector3 rg = cam.transform.right;
                Vector3 fwpos = cam.transform.position;
                if (rend.sharedMesh == null)
                    Debug.Log("MESH MISSING MESH " + this.transform.name+" mesh is: "+rend.transform.name);
                Vector2[] uvss = rend.sharedMesh.uv;

                #region MEshStuff
                // This maps world x and y into the capture frame. Example: orthographic size 1
                // gives distpers 2, and a vertex at the top-left corner (x = leftX, y = topY)
                // gets UV (0, 1).
                float distpers = cam.orthographicSize * 2;
                float topY = fwpos.y + distpers * 0.5f;
                float leftX = fwpos.x + distpers * 0.5f;
                if (!BillboardOnly)
                {
                    Vector3[] normals = rend.sharedMesh.normals;

                    Vector3[] vecs = rend.sharedMesh.vertices;

                    //This is to fix the shadow and light facing hemispheres on either side of the character
                    for (int ix = 0; ix < normals.Length; ix++)
                    {
                        if (vecs[ix].z > 0)
                        {
                            // Pulls the normal 15% toward mesh-space up and renormalizes; for
                            // example (1, 0, 0) becomes about (0.985, 0.174, 0).
                            normals[ix] = Vector3.Lerp(normals[ix], Vector3.up, 0.15f).normalized;
                        }
                        else
                        {
                            normals[ix] = Vector3.Lerp(normals[ix], Vector3.up, 0.15f).normalized;
                        }
                    }
                    if (LowPolyFatness > 0)
                    {
                        //This is basically just to fatten the mesh.
                        for (int ix = 0; ix < vecs.Length; ix++)
                        {
                            // Uses the bent normals from the loop above; with fatness 0.02 each
                            // vertex moves 0.02 units along its unit normal.
                            vecs[ix] += normals[ix] * LowPolyFatness;
                        }
                    }
                    for (int i = 0; i < uvss.Length; i++)
                    {
                        Vector3 vert2 = transform.TransformPoint(vert[i]);
                        // Planar projection into the capture frame. x is scaled by 0.25 so every
                        // vertex lands in the first quarter of the strip, and u grows as world x
                        // falls below leftX.
                        uvss[i].y = 1 - (topY - vert2.y) / distpers;
                        uvss[i].x = ((leftX - vert2.x) / distpers) * 0.25f;
                    }
                    Mesh mesh = Object.Instantiate(rend.sharedMesh);
                    if (LowPolyFatness > 0)
                    {
                        mesh.vertices = vecs;
                    }
                    mesh.uv = uvss;
                    mesh.normals = normals;
                    rend.sharedMesh = mesh;
                    for (int ix=0;ix< CreatePlanUvs.Length;ix++)
                    {
                        // Each extra mesh is copied, its UVs are reprojected from its unposed
                        // vertices through its own transform, and it takes the main renderer's
                        // material.
                        Mesh mesh2 = Object.Instantiate( CreatePlanUvs[ix].sharedMesh);
                        uvss = CreatePlanUvs[ix].sharedMesh.uv;
                        vert = CreatePlanUvs[ix].sharedMesh.vertices;
                        for (int i = 0; i < uvss.Length; i++)
                        {
                            Vector3 vert2 = CreatePlanUvs[ix].transform.TransformPoint(vert[i]);
                            uvss[i].y = 1 - (topY - vert2.y) / distpers;
                            uvss[i].x = ((leftX - vert2.x) / distpers) * 0.25f;
                        }
                        mesh2.uv = uvss;
                        CreatePlanUvs[ix].sharedMesh = mesh2;
                        CreatePlanUvs[ix].material = rend.material;
                    }
                }
                #endregion
                // rend.material gives this renderer its own material instance, which receives the
                // strips and is then assigned back as the shared material.
                Material mats = rend.material;
                if (!BillboardOnly)
                    mats.mainTexture = tx;
                mats.SetTexture("metal", mt);
                mats.SetTexture("generatednrm", nrm);
                mats.SetTexture("colmap", cols);
                rend.sharedMaterial = mats;
                if (Billboard != null)
                {
                    Billboard.sharedMaterial.mainTexture = tx;
                    Billboard.sharedMaterial.SetTexture("_BumpMap", nrm);
                    Billboard.sharedMaterial.SetTexture("metal", mt);
                    Billboard.sharedMaterial.SetTexture("colmap", cols);
                }
                // Returns the moved transform to the world origin, not to where it was before the
                // bake.
                par.position = Vector3.zero;
                rtex.Release();
                Destroy(cm);
            }
            if (!BillboardOnly)
            {
                // Outside BillboardOnly the parent must carry an Animator; it is switched on here,
                // also in edit mode while done is false.
                transform.parent.gameObject.GetComponent<Animator>().enabled = true;
            }
        }
    }
    /// <summary>
    /// Copies the whole render target into ntex at x = width * OffSet; with the 128-wide target,
    /// offsets 0 to 3 give x = 0, 128, 256, 384, filling the 512-wide strip. ReadPixels reads from
    /// the active target, so the previous one is saved and restored, and Apply uploads the pixels.
    /// </summary>
    public void CreateTwoD (RenderTexture tx, Texture2D ntex , float OffSet)
    {
        RenderTexture oldRT = RenderTexture.active;
        RenderTexture.active = tx;
        ntex.ReadPixels(new Rect(0, 0, tx.width, tx.height), Mathf.RoundToInt(tx.width * OffSet), 0);
        ntex.Apply();
        RenderTexture.active = oldRT;
    }
    public Color BackgroundCol = Color.black;
}
