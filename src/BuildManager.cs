/*
 * Holds two scene object references; its Awake and Update are empty.
 */
using UnityEngine;

public class BuildManager : MonoBehaviour
{
    public GameObject WebGLCanvas;
    public GameObject WarningPanel;

    void Awake()
    {
    }
   
    void Update()
    {
    }
}
