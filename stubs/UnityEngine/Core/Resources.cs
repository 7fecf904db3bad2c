// Plain stand-in for the Unity engine: Resources.Load, finding what the host registered under a path.
namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path)
        {
            if (path != null && CoreEngine.s_Resources.TryGetValue(path, out Object o) && CoreEngine.IsAlive(o))
            {
                return o;
            }
            return null;
        }
    }
}
