/*
 * Build makes the character prefab, the damage text and the swing sound inside the callback given
 * to EngineHost.Asset. It then creates the ExamplePlayer object, hands those three to its
 * component, and hangs a HUD canvas under it with a health fill bar, health text and kill text.
 * Character assembles the prefab on CharacterLayer: the controller is wired into a kinematic
 * motor, combat and animator components sit beside it, and MeshRoot, CameraFollowPoint and a
 * disabled camera are its children.
 */
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // Possession: ExamplePlayer with its character prefab (controller, motor, combat, animator, the
    // orbit camera child, MeshRoot and CameraFollowPoint), its HUD canvas and the "+x" damage text.
    public static class Player
    {
        // The character sits on its own layer, so attacks and the camera ray see only the world.
        const int CharacterLayer = 8;

        public static void Build()
        {
            // These are declared here so the callback below can assign them for the fields that
            // are set after it.
            GameObject prefab = null;
            Text damage = null;
            AudioClip swing = null;
            EngineHost.Asset(() =>
            {
                prefab = Character();
                damage = new GameObject("DamageText").AddComponent<Text>();
                swing = Art.Sound("Swing", 0.5f);
                return 0;
            });

            GameObject go = Scenes.Object("ExamplePlayer");
            ExamplePlayer player = go.AddComponent<ExamplePlayer>();
            player.characterPrefab = prefab;
            player.damagePrefab = damage;
            player.swingSound = swing;
            // A layer mask of 1 has only bit 0 set, so layer 0 is hit and CharacterLayer (bit 8,
            // mask value 256) is not.
            player.attackLayers = 1;

            GameObject canvas = Scenes.Object("Canvas", go.transform);
            canvas.AddComponent<Canvas>();
            GameObject health = Scenes.Object("Health", canvas.transform);
            Scenes.Object("FillBar", health.transform).AddComponent<Image>();
            Scenes.Object("Text", health.transform).AddComponent<Text>();
            Scenes.Object("Kills", canvas.transform).AddComponent<Text>();
        }

        static GameObject Character()
        {
            GameObject root = new GameObject("Character");
            root.layer = CharacterLayer;
            ExampleCharacterController controller = root.AddComponent<ExampleCharacterController>();
            root.AddComponent<KinematicCharacterMotor>().CharacterController = controller;
            root.AddComponent<CombatController>();
            root.AddComponent<CharacterAnimator>();
            controller.MeshRoot = Scenes.Object("MeshRoot", root.transform).transform;
            controller.CameraFollowPoint = Scenes.Object("CameraFollowPoint", root.transform).transform;
            controller.CameraFollowPoint.localPosition = new Vector3(0, 1.6f, 0);

            // Drawn over the battle camera while possessed.
            GameObject cam = Scenes.Object("CharacterCamera", root.transform);
            Camera camera = cam.AddComponent<Camera>();
            // Depth 1 renders after cameras at the default depth 0, so its image lands on top of
            // theirs.
            camera.depth = 1;
            camera.enabled = false;
            cam.AddComponent<ExampleCharacterCamera>().Camera = camera;
            return root;
        }
    }
}
