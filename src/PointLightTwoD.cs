using UnityEngine;

// A point light of the 2D light grid; NavGrid keeps a list of them that nothing fills yet.
public class PointLightTwoD : MonoBehaviour
{
}
