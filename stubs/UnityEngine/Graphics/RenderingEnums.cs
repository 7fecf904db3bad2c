// Plain stand-in for the Unity engine: the rendering enums (UnityEngine.Rendering and UnityEngine).
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Each enum here keeps only some of Unity's members: ShadowCastingMode, for one, lacks Unity's
    /// TwoSided and ShadowsOnly.
    /// </summary>
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    public enum TextureDimension
    {
        Tex2D = 2,
        Tex3D = 3,
        Tex2DArray = 5
    }

    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        ARGBHalf = 2,
        Default = 7,
        RGFloat = 12,
        RHalf = 15,
        R8 = 16,
        RInt = 19,
        RG16 = 25,
        R16 = 28
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }
}
