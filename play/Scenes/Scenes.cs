/*
 * Registers each scene builder with EngineHost under its name, after building Prefabs and
 * BattleAssets, which the builders read. Object is the shared helper that makes a named GameObject
 * and can parent it.
 */
using UnityEngine;

namespace Play
{
    // The scenes the editor would hold, built in code from the game's own classes.
    public static class Scenes
    {
        public const string FirstScene = "MenuMain";

        public static void RegisterAll()
        {
            Prefabs.Build();
            BattleAssets.Build();
            EngineHost.RegisterScene("MenuMain", MenuMain.Build);
            EngineHost.RegisterScene("DesertMap", () => DesertMap.Build(1000, Vector3.zero));
            EngineHost.RegisterScene("DunesMap", () => DesertMap.Build(2000, new Vector3(-500, 0, -500)));
            EngineHost.RegisterScene("Tools", Tools.Build);
            EngineHost.RegisterScene("Sandbox", Sandbox.Build);
        }

        public static GameObject Object(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                // Passing false keeps the new object's local values instead of its world position.
                go.transform.SetParent(parent, false);
            }
            return go;
        }
    }
}
