/*
 * In the editor, ticking CopyNow overwrites this object's mesh bone weights with Copyfrom's,
 * matched by vertex index, then clears the flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class bonecopy : MonoBehaviour
{

    public SkinnedMeshRenderer Copyfrom;
    public bool CopyNow;

    void Update()
    {
        transform.position = transform.position;
        if (CopyNow)
        {
            CopyNow = false;
            SkinnedMeshRenderer skinMesh = gameObject.GetComponent<SkinnedMeshRenderer>();
            BoneWeight[] weights = skinMesh.sharedMesh.boneWeights;
            BoneWeight[] sourceWeights = Copyfrom.sharedMesh.boneWeights;
            // Vertices past the end of the source keep their own weights, and extra source entries
            // are ignored.
            for (int i = 0; i < weights.Length; i++)
            {
                if (i < sourceWeights.Length)
                {
                    weights[i] = sourceWeights[i];
                }
            }
            // boneWeights returns a copy, so the edited array must be assigned back.
            skinMesh.sharedMesh.boneWeights = weights;
        }
    }
}
