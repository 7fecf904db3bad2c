/*
 * Component holding one vertex index and its starting position.
 */
using UnityEngine;
public class VertEdSingle : MonoBehaviour
{
    public Vector3 StartPos;
    public int VertIndex;
}
