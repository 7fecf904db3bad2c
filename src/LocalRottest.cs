/*
 * Debug helper that draws this transform's axes each frame and logs their lengths when written in
 * the parent's axes, plus the length of forward rebuilt from its components; with orthonormal axes
 * every logged length is 1.
 */
using UnityEngine;

public class LocalRottest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Debug.DrawRay(transform.position, transform.forward, Color.blue);
        Debug.DrawRay(transform.position, transform.right, Color.red); 
        Debug.DrawRay(transform.position, transform.up, Color.green);
        // Each vector holds the dot products of one axis with the parent's right, up and forward,
        // so a parent is required.
        Vector3 testfor = new Vector3(Vector3.Dot(transform.forward, transform.parent.right), Vector3.Dot(transform.forward, transform.parent.up), Vector3.Dot(transform.forward, transform.parent.forward));
        Vector3 testright = new Vector3(Vector3.Dot(transform.right, transform.parent.right), Vector3.Dot(transform.right, transform.parent.up), Vector3.Dot(transform.right, transform.parent.forward));
        Vector3 testup = new Vector3(Vector3.Dot(transform.up, transform.parent.right), Vector3.Dot(transform.up, transform.parent.up), Vector3.Dot(transform.up, transform.parent.forward));

        Debug.Log("testfor.mag = " + testfor.magnitude + ", testright.mag = " + testright.magnitude + ", testup.mag = " + testup.magnitude);
        // Recombines the components with the parent's axes, which should reproduce
        // transform.forward.
        Vector3 nfwd = (transform.parent.forward * testfor.z) + (transform.parent.right * testfor.x) + (transform.parent.up * testfor.y);
        Debug.Log("Calculated forward magnitude = " + nfwd.magnitude);
    }
}
