// Plain stand-in for the Unity engine: Canvas (a container that holds no logic here).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
    }
}
