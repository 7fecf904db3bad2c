/*
 * Builds a test scene in play mode. It has a fly camera that shows FPS, a rotated parent whose
 * child carries LocalRottest, and a logger object that holds ScriptLister beside two disabled
 * components. It also has a small rig for GenerateLowTex, water, and night lighting wired the same
 * way as the battle map but with other colours.
 */
using UnityEngine;

namespace Play
{
    // Sandbox: the debug and lighting components in play mode.
    public static class Sandbox
    {
        public static void Build()
        {
            GameObject cam = Scenes.Object("Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<FlyCamera>().ShowFps = true;

            GameObject parent = Scenes.Object("RotParent");
            // The child's world rotation is the parent's (30, 45, 10) combined with its local (0,
            // 20, 0), so its local and world rotations differ.
            parent.transform.rotation = Quaternion.Euler(30, 45, 10);
            GameObject child = Scenes.Object("LocalRottest", parent.transform);
            child.transform.localRotation = Quaternion.Euler(0, 20, 0);
            child.AddComponent<LocalRottest>();

            GameObject logger = Scenes.Object("Logger");
            // These are added disabled, so they are present on the object, but Update is not
            // called on them while they stay disabled.
            logger.AddComponent<WaterVol>().enabled = false;
            logger.AddComponent<FlyCamera>().enabled = false;
            logger.AddComponent<ScriptLister>();

            // A rig: root -> body (Animator) -> low mesh (GenerateLowTex) beside a billboard.
            GameObject root = Scenes.Object("Rig");
            GameObject body = Scenes.Object("Body", root.transform);
            Animator animator = body.AddComponent<Animator>();
            animator.enabled = false;
            // One bone array is shared by both skinned meshes.
            Transform[] bones = { Scenes.Object("Hips", body.transform).transform };
            GameObject lowMesh = Scenes.Object("LowMesh", body.transform);
            SkinnedMeshRenderer lowSkin = lowMesh.AddComponent<SkinnedMeshRenderer>();
            lowSkin.sharedMesh = Art.Skin(Art.Cube("LowRig"), bones);
            lowSkin.sharedMaterial = Art.Material("Standard");
            GameObject billboard = Scenes.Object("Billboard", body.transform);
            SkinnedMeshRenderer billSkin = billboard.AddComponent<SkinnedMeshRenderer>();
            billSkin.sharedMesh = Art.Skin(Art.Quad("BillboardQuad"), bones);
            billSkin.sharedMaterial = Art.Material("Standard");
            // GenerateLowTex sits on the low mesh and is pointed at the sibling billboard
            // renderer.
            GenerateLowTex bake = lowMesh.AddComponent<GenerateLowTex>();
            bake.Billboard = billSkin;
            bake.BackgroundCol = Color.gray;

            GameObject water = Scenes.Object("Water");
            water.AddComponent<MeshFilter>().sharedMesh = Art.Quad("WaterQuad");
            water.AddComponent<MeshRenderer>();
            water.AddComponent<WaterVol>();

            GameObject sun = Scenes.Object("Sun");
            sun.AddComponent<Light>();
            // The same BGUEBSLight and UEBSTwoLighting instances reach the day cycle through these
            // locals.
            BGUEBSLight sunLight = sun.AddComponent<BGUEBSLight>();
            GameObject lighting = Scenes.Object("Lighting");
            UEBSTwoLighting twoLighting = lighting.AddComponent<UEBSTwoLighting>();
            TimeOfDayUEBStwo day = lighting.AddComponent<TimeOfDayUEBStwo>();
            day.SetToNight = true;
            day.NightMat = Art.Material("Skybox/Night");
            day.Sun = sunLight;
            day.Lighting = twoLighting;
            day.SunCol = new Color(0.2f, 0.2f, 0.4f, 1);
            day.SkyTop = new Color(0.02f, 0.02f, 0.1f, 1);
            day.SkyHorz = new Color(0.1f, 0.1f, 0.3f, 1);
            day.Ground = new Color(0.05f, 0.05f, 0.1f, 1);
        }
    }
}
