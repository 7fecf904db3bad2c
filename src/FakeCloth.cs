using UnityEngine;

// Cheap cloth for baked characters: each listed bone keeps part of its previous world rotation, so
// capes and banners trail the animated pose. CharacterRenderer3 calls UpdateCloth once per baked
// frame, after the pose is set.
public class FakeCloth : MonoBehaviour
{
    public Transform[] ClothBones = new Transform[0];
    [Range(0f, 1f)] public float Drag = 0.5f;

    private Quaternion[] lastRotations;

    public void UpdateCloth()
    {
        if (lastRotations == null || lastRotations.Length != ClothBones.Length)
        {
            lastRotations = new Quaternion[ClothBones.Length];
            for (int i = 0; i < ClothBones.Length; i++)
            {
                lastRotations[i] = ClothBones[i].rotation;
            }
            return;
        }
        for (int i = 0; i < ClothBones.Length; i++)
        {
            ClothBones[i].rotation = Quaternion.Slerp(ClothBones[i].rotation, lastRotations[i], Drag);
            lastRotations[i] = ClothBones[i].rotation;
        }
    }
}
