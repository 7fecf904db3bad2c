using UnityEngine;

// Keeps the local collision plane under the object it follows (the main camera, or the possessed
// character), across the ground plane only.
public class TestGridToCpu : MonoBehaviour
{
    public Transform ObjectFollow;

    private void Update()
    {
        if (ObjectFollow)
        {
            transform.position = new Vector3(ObjectFollow.position.x, transform.position.y, ObjectFollow.position.z);
        }
    }
}
