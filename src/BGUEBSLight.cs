using UnityEngine;

// The sun of the custom lighting: its colour and direction go to the shaders every frame.
public class BGUEBSLight : MonoBehaviour
{
    public Color color = Color.white;

    private void Update()
    {
        Shader.SetGlobalVector("SunColor", new Vector4(color.r, color.g, color.b, color.a));
        Shader.SetGlobalVector("SunDirection", transform.forward);
    }
}
