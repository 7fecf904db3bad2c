using UnityEngine;

// The local collision plane: it keeps under the object it follows (the main camera, or the
// possessed character) at the ground height NavGrid reads back for the Res x Res cells around it.
public class TestGridToCpu : MonoBehaviour
{
    public Transform ObjectFollow;
    public int Res = 8;

    private void Update()
    {
        Vector3 p = ObjectFollow.position;
        float height = transform.position.y;
        // GhReturn holds the section asked for last frame, row by row along z.
        if (NavGrid.GhReturn != null && NavGrid.GhReturn.Length == Res * Res)
        {
            height = NavGrid.GhReturn[(Res / 2) * Res + Res / 2];
        }
        transform.position = new Vector3(p.x, height, p.z);
        NavGrid.GetGridSection(Res, new Vector2(p.x - Res / 2, p.z - Res / 2));
    }
}
