/*
 * Builds, inside one EngineHost.Asset call, the shared compute shaders, the projectile settings
 * and three armies, each army pointing at a character prefab built here and registered as a
 * resource. The order inside Build matters: the shaders and Blood exist before MakeProjectile and
 * MakeArmy read them, and Character reads the skin and LOD shaders. Character assembles a bone
 * rig, a skinned body, one clip per entry of Clips plus three fall clips, and returns the resource
 * path that MakeArmy stores as the army's PrefabName.
 */
using UnityEngine;

namespace Play
{
    // The assets the editor holds: the compute shaders, the projectiles, and three army types (melee,
    // ranged, and the base of the custom units' category) whose PrefabName loads a character prefab
    // from Resources.
    public static class Prefabs
    {
        public static Army[] Armies;
        public static ProjectileSettings[] Projectiles;
        public static ProjectileSettings Blood;
        public static ComputeShader AiCompute, SkinCompute, LodCompute, ProjectileCompute;

        // The character's clips in MeshData.Animations order, then the fall clips.
        static readonly string[] Clips = { "Idle", "Walk", "Jog", "Run", "IdleCombat", "StrafeLeft", "StrafeRight", "StrafeBack", "Attack", "ChargeAttack", "Block", "Death" };

        public static void Build()
        {
            EngineHost.Asset(() =>
            {
                AiCompute = new ComputeShader("GpuAi");
                SkinCompute = new ComputeShader("Skin");
                LodCompute = new ComputeShader("Lod");
                ProjectileCompute = new ComputeShader("Projectile");
                // Projectiles[0] is the arrow that the archer army is given below.
                Projectiles = new[] { MakeProjectile("Arrow", 80), MakeProjectile("Bullet", 300) };
                // Blood is built before the armies, since MakeArmy hands it to each as
                // BloodParticle.
                Blood = MakeProjectile("Blood", 10);
                Blood.BloodSplatAdd = 1;
                Armies = new[]
                {
                    MakeArmy("Swordsman", "Infantry", Character("Swordsman")),
                    MakeArmy("Archer", "Ranged", Character("Archer", true)),
                    MakeArmy("Militia", "Custom", Character("Militia"))
                };
                // The changes below go by index in the array above: 0 is the swordsman, 1 the
                // archer, 2 the militia.
                Armies[0].Damage = 20;
                Armies[0].HitForce = 2;
                Armies[1].MaxHealth = 80;
                Armies[1].Damage = 15;
                Armies[1].AttackRange = 50;
                Armies[1].Projectile = Projectiles[0];
                // Points at LOD 1, the muzzle-flash LOD that Character adds only for the archer,
                // whose character is built with muzzleFlash true.
                Armies[1].muzzleFlashIndexLod = 1;
                Armies[1].SoundLibrary = 1;
                Armies[2].Spacing = 2;
                return 0;
            });
        }

        static ProjectileSettings MakeProjectile(string name, float speed)
        {
            ProjectileSettings p = new GameObject(name).AddComponent<ProjectileSettings>();
            p.ProjectileShader = ProjectileCompute;
            p.CamProjSpeed = speed;
            return p;
        }

        static Army MakeArmy(string name, string category, string prefabName)
        {
            Army army = new GameObject(name + "Army").AddComponent<Army>();
            army.BattleUnitSetting.UnitName = name;
            army.BattleUnitSetting.UnitCategory = category;
            army.PrefabName = prefabName;
            army.GpuAiCompute = AiCompute;
            army.BloodParticle = Blood;
            Army.AnimationList a = army.Animations;
            // Each number is an index into Clips, and so into MeshData.Animations: 0 Idle, 4
            // IdleCombat, 5 to 7 the strafes, 8 Attack, 9 ChargeAttack, 10 Block, 11 Death.
            // Reordering Clips means changing these numbers. Walk, Jog and Run (1 to 3) are not
            // assigned here.
            a.Idle = new[] { 0 };
            a.IdleCombat = 4;
            a.strafeLeft = 5;
            a.strafeRight = 6;
            a.strafeBack = 7;
            a.Attacks = new[] { 8 };
            a.ChargeAttacks = new[] { 9 };
            a.Block = 10;
            a.Deaths = new[] { 11 };
            return army;
        }

        // A rig (hips, spine, neck, head, upper arms and legs) under an Animator with one clip per
        // animation, a skinned placeholder body as the only LOD, and the crowd renderer. Registered
        // in Resources as Characters/NAME.
        static string Character(string name, bool muzzleFlash = false)
        {
            GameObject root = new GameObject(name);
            Animator animator = root.AddComponent<Animator>();
            // Each offset is local to its parent, so with the root at its default placement the
            // hips sit at (0,1,0), the spine at (0,1.2,0), the neck at (0,1.6,0) and the head at
            // (0,1.75,0).
            Transform hips = Bone("Hips", root.transform, new Vector3(0, 1, 0));
            Transform spine = Bone("Spine", hips, new Vector3(0, 0.2f, 0));
            Transform neck = Bone("Neck", spine, new Vector3(0, 0.4f, 0));
            Transform[] bones =
            {
                hips, spine, neck, Bone("Head", neck, new Vector3(0, 0.15f, 0)),
                Bone("LeftUpperArm", spine, new Vector3(-0.25f, 0.35f, 0)), Bone("RightUpperArm", spine, new Vector3(0.25f, 0.35f, 0)),
                Bone("LeftUpperLeg", hips, new Vector3(-0.1f, -0.1f, 0)), Bone("RightUpperLeg", hips, new Vector3(0.1f, -0.1f, 0))
            };
            Avatar avatar = new Avatar();
            foreach (Transform bone in bones)
            {
                // Each bone name must be a HumanBodyBones member, or Enum.Parse throws.
                avatar.SetBone((HumanBodyBones)System.Enum.Parse(typeof(HumanBodyBones), bone.name), bone.name);
            }
            animator.avatar = avatar;

            GameObject body = new GameObject("Body");
            body.transform.SetParent(root.transform, false);
            SkinnedMeshRenderer skin = body.AddComponent<SkinnedMeshRenderer>();
            // The bones are placed before skinning, so the bind poses match this rest pose; the
            // cube's 24 vertices are spread over the 8 bones by index.
            skin.sharedMesh = Art.Skin(Art.Cube(name + "Body"), bones);
            skin.bones = bones;
            skin.rootBone = hips;
            Material material = Art.Material("Character");
            material.mainTexture = Art.Texture(4, 4, Color.white);
            skin.sharedMaterial = material;

            CharacterSetup3 setup = root.AddComponent<CharacterSetup3>();
            CharacterSetup3.CharacterMesh data = setup.MeshData;
            // Three extra slots hold the fall clips: 0 to 11 are the animations, 12 Fall, 13
            // Tumble and 14 GetUp. All fifteen go to the animator controller, but only the first
            // twelve go to Animations.
            AnimationClip[] clips = new AnimationClip[Clips.Length + 3];
            data.Animations = new CharacterSetup3.AnimationData[Clips.Length];
            for (int i = 0; i < Clips.Length; i++)
            {
                clips[i] = AnimationClip.Create(name + Clips[i], 1);
                data.Animations[i] = new CharacterSetup3.AnimationData { Clip = clips[i], KeyFrames = 10 };
            }
            data.FallAnimation = Fall(clips, Clips.Length, name + "Fall");
            data.TumbleAnimation = Fall(clips, Clips.Length + 1, name + "Tumble");
            data.FallGetUp = Fall(clips, Clips.Length + 2, name + "GetUp");
            animator.runtimeAnimatorController = new RuntimeAnimatorController(clips);
            data.Lods = new[] { new CharacterSetup3.LodInfo { SkinnedMeshes = new[] { skin }, MaxRenderDist = 1000 } };
            if (muzzleFlash)
            {
                // The flash of a shot: a second LOD at every distance, named by the army as its muzzle flash.
                SkinnedMeshRenderer flash = new GameObject("MuzzleFlash").AddComponent<SkinnedMeshRenderer>();
                flash.transform.SetParent(root.transform, false);
                flash.sharedMesh = Art.Skin(Art.Quad(name + "Flash"), bones);
                flash.bones = bones;
                flash.sharedMaterial = material;
                // The body stays LOD 0 and the flash becomes LOD 1; both share the body's material
                // and draw up to a distance of 1000.
                data.Lods = new[] { data.Lods[0], new CharacterSetup3.LodInfo { SkinnedMeshes = new[] { flash }, MaxRenderDist = 1000 } };
            }
            data.RootBone = hips;
            // bones[3] is Head in the array above.
            data.HeadBone = bones[3];

            CharacterRenderer3 renderer = root.AddComponent<CharacterRenderer3>();
            renderer.SkinCompute = SkinCompute;
            renderer.LodCompute = LodCompute;
            // Registered only once the prefab is complete; the returned path is what MakeArmy
            // stores as PrefabName.
            EngineHost.RegisterResource("Characters/" + name, root);
            return "Characters/" + name;
        }

        static CharacterSetup3.AnimationData Fall(AnimationClip[] clips, int index, string name)
        {
            // Fills the given slot of the controller's clip array and returns the matching
            // animation entry.
            clips[index] = AnimationClip.Create(name, 1);
            return new CharacterSetup3.AnimationData { Clip = clips[index], KeyFrames = 10 };
        }

        static Transform Bone(string name, Transform parent, Vector3 localPosition)
        {
            Transform bone = new GameObject(name).transform;
            // Parented without keeping world position, then placed relative to the parent.
            bone.SetParent(parent, false);
            bone.localPosition = localPosition;
            return bone;
        }
    }
}
