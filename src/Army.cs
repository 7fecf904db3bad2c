/*
 * Simulates one army of units on the GPU: it keeps the army's tuning, registers the army as a
 * GPUArmy record, spawns its units as GPUAi records, and binds and dispatches the compute kernels
 * that move, fight and animate them. Awake builds shared buffers and caches character and
 * projectile instances. Start turns animation clips into a frame reel, derives attack speeds and
 * appends the army to GpuArmies. The second Update lays the units out in a grid through SpawnAi.
 * The static lists and buffers are shared by every army: SetAll rebuilds the unit buffers from
 * AllGpuAi, RunGpuAi binds them, RequestKillCounts with OnCompleteReadback copies kill and death
 * counts back, and OnDestroy disposes and clears them.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class Army : MonoBehaviour
{

    /// <summary>
    /// Cube mesh that OnDrawGizmos takes from a temporary primitive the first time it draws; it is
    /// serialized, so the cached mesh stays with the component.
    /// </summary>
    [SerializeField, HideInInspector]
    public Mesh CubeWire;

    public BattleUnitSettings BattleUnitSetting;
    
    /// <summary>
    /// Trades formation width for depth. SpawnArmy multiplies the row length by it and the gizmo
    /// divides the depth by it, so 2 gives rows twice as long and half as deep, and 0.5 the
    /// reverse.
    /// </summary>
    [Range(0.5f, 2)]
    public float RankShape = 1;
    public bool KillAtStart;

    /// <summary>
    /// Number of RunGpuAi dispatch passes that KillAtStart waits before it sends killall. With 50,
    /// kstrt first exceeds it on the 51st pass, killall goes out once, and KillAtStart turns itself
    /// off.
    /// </summary>
    public int FramesToKill = 50;

    int kstrt = 0;

    [Header("LOD Settings")]

    public bool DebugRangeFiring;
    public bool SuicidePile;
    public bool Vehicle;
    public bool VanishOnDeath;
    public bool NoBlood;
    public int SoundLibrary;
    public int VisionAlertness = 1;
    public int BackGroundSounds;
    public float FightingSoundMult = 1;
    public float ExplodeForceMult = 1;
    public float ExplodeHeightOffset = 1;


    public ProjectileSettings SpawnParticleOnDeath;

    public bool SpawnAtRotation;
    public int ParticleAmount = 50;
    public bool TestOrder;
    public bool UseLatestTarget;
    public int OrderTest;
    public Vector3 LocalHeadLook = Vector3.forward;
    public float ProjectileVelocity = 60;
    /// <summary>
    /// Percentage. RunGpuAi sends (100 - Accuracy) * 0.01 as "accuracy", so 80 becomes 0.2 and 100
    /// becomes 0.
    /// </summary>
    public float Accuracy = 80;
    public float ProjectileSpawnHeight = 1.2f;
    /// <summary>
    /// Index into CharacterMesh.MeshData.Lods whose RenderStates texture, and its width, RunGpuAi
    /// binds. It must be a valid index for the loaded character.
    /// </summary>
    public int muzzleFlashIndexLod = 0;
    /// <summary>
    /// Also scales the projectile pool reserved in SetAn, and is sent as BurstAmount only when the
    /// army has a Projectile.
    /// </summary>
    public int BurstCount = 1;
    public float BurstDelay = 0.1f;

    /// <summary>
    /// Number of units SpawnArmy creates. It also sizes the projectile pool, the row length and the
    /// formation span used for FarthestArmies.
    /// </summary>
    public int ArmyCount = 1000;
    public float Spacing = 1;
    public int GridSpace = 1;
    public float Weight = 180;
    [HideInInspector]
    public float WeightRatio = 1;

    /// <summary>
    /// Starting Health of every spawned unit. A rider's Awake adds its own MaxHealth to its
    /// Mount's.
    /// </summary>
    public int MaxHealth = 100;
    public int Damage = 10;
    public float BlockTime = 0.5f;
    public float BlockProjSpeedNerf = 0.5f;
    public float FireStrafeRate = 0.2f;

    public ProjectileSettings BloodParticle;

    public float AttackRange = 1.2f;
    /// <summary>
    /// Used only when Animations.ChargeAttacks is non-empty; otherwise CreateGPUArmy sends
    /// AttackRange in its place.
    /// </summary>
    public float ChargeAttackRange = 1.2f;
    /// <summary>
    /// Divides each attack clip's keyframe count in Start to give its playback speed. Below 0.4,
    /// RunGpuAi sends a DamageTime of 0 instead of DamageTimeNormalize.
    /// </summary>
    public float AttackSpeed = 1.5f;
    [HideInInspector]
    public float AttackSpeedUnmodified = 1.5f;
    public float DamageTimeNormalize = 0.55f;
    public float ChargeAttackSpeed = 2;
    public float AttackBreakTime = 0.8f;
    public float AttackCrossFadeMult = 1;
    public float WalkSpeed = 1.5f;
    public float JogSpeed = 3f;
    public float RunSpeed = 5f;
    public float RunAttackSpeed = 4;
    public float TurnSpeedMlt = 1;
    public float MoveAcceleration = 2;
    public float FallAnimSpeedMult = 1f;
    public float TumbleAnimSpeedMult = 1f;
    public float GetUpAnimSpeedMult = 1f;
    public int DudeDebug;

    /// <summary>
    /// Another Army that carries this one. The rider's Awake marks the mount's MountState as 2 and
    /// its own as 1, and copies its Team and HoldPosition onto the mount.
    /// </summary>
    public Army Mount;

    /// <summary>
    /// Renderer that SpawnAi adds characters to and whose matrix, animation and lerp buffers the
    /// kernels write. If unset, Awake takes it from the LoadedCharacters cache or instantiates it
    /// from Resources by PrefabName.
    /// </summary>
    public CharacterRenderer3 CharacterMesh;
    public string PrefabName;

    /// <summary>
    /// Per-army compute shader. Awake also copies it into the static AiCompute used by CancelOrder
    /// and SelectAi, so the last army to wake decides which shader those use.
    /// </summary>
    public ComputeShader GpuAiCompute;



    /// <summary>
    /// When null, RunGpuAi sends "ranged" as 0, binds this army's own fallback ProjectilesAdd
    /// buffer, and uses the splash-damage path of kernel 12 if SplashDamage is above 0.
    /// </summary>
    public ProjectileSettings Projectile;


    [Header("GPU Spawn Settings")]
    public bool HoldPosition;
    public RenderTexture aiHalfProps;
    /// <summary>
    /// Eight neighbour offsets (four axis and four diagonal) in x and y, sent as "directions".
    /// Entries 8 and 9 stay zero.
    /// </summary>
    Vector4[] connects;
    /// <summary>
    /// Side length of the square AiHalfProps texture, set by SetAll and sent as XResArmy.
    /// </summary>
    static int renderstateres;
    /// <summary>
    /// GPU copy of AllGpuAi for every army, with a 96-byte stride that matches GPUAi. It holds a
    /// single placeholder element until SetAll sizes it.
    /// </summary>
    public static ComputeBuffer AllAi;
    public static RenderTexture AiHalfProps;
    public static ComputeShader AiCompute;
    /// <summary>
    /// One int per unit once SetAll has run, zeroed on each rebuild and bound to kernels 0 and 1.
    /// </summary>
    public static ComputeBuffer AiDamage;
    /// <summary>
    /// 500 ints on the GPU. Each army's kills sit at MyArmyIndex and its deaths at MyArmyIndex plus
    /// the army count; the selection slots from GetCountSlot sit above those.
    /// </summary>
    public static ComputeBuffer KillCounts;

    /// <summary>
    /// GPU copy of GpuArmies with a 192-byte stride that matches GPUArmy. It is reallocated only
    /// when the army count changes.
    /// </summary>
    public static ComputeBuffer AllArmies;
    /// <summary>
    /// Last kill-count readback. RequestKillCounts issues a new one only after this one reports
    /// done, so at most one is in flight.
    /// </summary>
    static AsyncGPUReadbackRequest request;
    static int[] kls;
    static int[] rem;
    public static int KillCountSlot = 0;
    public static bool GenerateColors = false;
    /// <summary>
    /// CPU list of every unit across all armies. A unit's position in it is the global index stored
    /// in SpawnedAi.x and used to address AllAi.
    /// </summary>
    public static List<GPUAi> AllGpuAi;
    /// <summary>
    /// Settings of every army in registration order. An army's MyArmyIndex is its position here and
    /// also its slot in AllArmies and KillCounts.
    /// </summary>
    public static List<GPUArmy> GpuArmies;
    /// <summary>
    /// Units spawned by any army since SetAll last rebuilt AllAi. SetAll does nothing while it is 0
    /// and resets it after a rebuild.
    /// </summary>
    public static int SpawnCheckWorld = 0;
    /// <summary>
    /// Static, so once any army finishes its first Update, the next RunGpuAi call of any army
    /// rebuilds its MyAi and clears the flag for all.
    /// </summary>
    static bool NewArmy = false;
    static int scounter = 0;
    /// <summary>
    /// Count of units across all armies. It sizes the CancelOrder and SelectAi dispatches at 32
    /// units per thread group.
    /// </summary>
    public static int GlobalTotalAi = 0;
    public static Unity.Collections.NativeArray<int> data;



    /// <summary>
    /// This army's SpawnedAi entries on the GPU, 8 bytes per Vector2, which kernels use to find
    /// their units in AllAi and in the renderer.
    /// </summary>
    public ComputeBuffer MyAi;
    /// <summary>
    /// One (StartFrame, EndFrame) pair per clip, laid out by SetAn in the order the ...V ranges
    /// describe.
    /// </summary>
    private ComputeBuffer Reel;
    List<Vector2> AnimReel;

    public int Team;
    public int SplashDamage;
    public int SplashDamageArea;
    [HideInInspector]
    float SplashId = 0;

    public float HitForce;
    public float BlockChance = 0;
    public float BlockProjectileChance;
    public float BlockProjectileForce;
    public bool StrafeDodge;
    public bool FireStrafe;

    public AnimationList Animations;
    public AnimationList MountAnimations;

    public float Delta = 0;
    public float DeltaMove = 0;
    public float BrainDelta = 0;
    [SerializeField]
    Vector3 MoveThreadVec;
    bool Spawn = false;


    float sttimer = 0;

    bool getfarthest = false;

    public List<Army> Enemies;
    bool AddEnemies;
    public bool Respawn;
    int CheckGrid;
    int CheckGridTest;
    Vector3 CheckGridPos;
    float CheckGDist;
    int ChooseRanAttack;
    /// <summary>
    /// TotalKills and Dead are overwritten from the KillCounts readback; Remaining only counts up,
    /// once per SpawnAi call.
    /// </summary>
    public int TotalKills = 0;
    public int Remaining = 0;
    public int Dead = 0;
    bool AlreadyDone;
    bool created;
    [HideInInspector]
    public bool MyTurn = false;
    bool SpawnArmyNow = false;
    /// <summary>
    /// Update counter that fires SpawnArmy once. It reaches 1 on the first Update and 2 on the
    /// second, which triggers the spawn and parks it at -10, where it no longer counts.
    /// </summary>
    int spcount = 0;


    #region Select
    /// <summary>
    /// Filled from the KillCounts readback at the slots Start reserved with GetCountSlot.
    /// </summary>
    public static int SelectionState;
    public static int SelectionHp;
    public static int AttackState;
    public static int AttackStateIndex;
    static int selectid = 0;
    #endregion

    public static bool GameClosed = false;
    public bool NoFall = false;

    public static int AvHpIndex;

    /// <summary>
    /// Moves one unit at spawn: the unit whose per-army spawn index equals AiIndex gets
    /// SpawnPosition's x and z. Height is not taken from the transform.
    /// </summary>
    [System.Serializable]
    public class CustomSpawnArea
    {
        public int AiIndex;
        public Transform SpawnPosition;
    }

    [System.Serializable]
    public class BattleUnitSettings
    {
        public string UnitName;
        public string UnitCategory;
    }

    /// <summary>
    /// The int fields are clip indices into the character's MeshData.Animations. SetAn fills the
    /// hidden ...V fields as (first reel entry, number of entries) into Reel.
    /// </summary>
    [System.Serializable]
    public class AnimationList
    {
        public int[] Idle;
        public int IdleCombat;
        [HideInInspector]
        public Vector2 IdleV;
        [HideInInspector]
        public Vector2 IdleCombatV;
        [HideInInspector]
        public Vector2 WalkV;
        [HideInInspector]
        public Vector2 JogkV;
        public int strafeLeft;
        public int strafeRight;
        public int strafeBack;
        [HideInInspector]
        public Vector2 RunV;
        public int[] Attacks;
        [HideInInspector]
        public Vector2 AttackV;
        public int[] ChargeAttacks;
        [HideInInspector]
        public Vector2 ChargeAttackV;
        public int Block;
        [HideInInspector]
        public Vector2 BlockV;
        public int[] Deaths;
        [HideInInspector]
        public Vector2 DeathsV;
        /// <summary>
        /// Filled in Start with one playback speed per entry in Attacks; index 0 goes to the GPU as
        /// AnimAttackSpeed.
        /// </summary>
        public float[] CalculatedAttackSpeed;
        public float CalculatedChargeAttackSpeed;
        public int Walk = 1;
        public int Jog = 2;
        public int Run = 3;
        /// <summary>
        /// Sent as StrafeSpeed only while StrafeDodge is on.
        /// </summary>
        public float StrafeSpeedMult = 1f;
        public float IdleSpeedMult = 1f;
        public float WalkSpeedMult = 1f;
        public float JogSpeedMult = 1f;
        public float RunSpeedMult = 1f;
    }

    /// <summary>
    /// A non-empty array turns on AreaSpawning in Awake, which makes SpawnAi check every entry for
    /// each unit it spawns.
    /// </summary>
    public CustomSpawnArea[] CustomAreaSpawners;

    bool AreaSpawning = false;


    [HideInInspector]
    public bool PlayerSplash = false;


    /// <summary>
    /// Hands out consecutive indices into KillCounts from KillCountSlot, which ThreadManager starts
    /// at 200, above the per-army kill and death slots. OnDestroy resets the counter to 0.
    /// </summary>
    public static int GetCountSlot()
    {

        // Post-increment: with KillCountSlot at 200, this call returns 200 and leaves 201 for the
        // next caller.
        KillCountSlot++;
        return KillCountSlot - 1;
    }
    /// <summary>
    /// SpawnedAi.Count when MyAi was last built. A change forces RunGpuAi to rebuild MyAi.
    /// </summary>
    int lastscount;
    /// <summary>
    /// Units this army spawned since MyAi was last uploaded. Any value above 0 forces a rebuild.
    /// </summary>
    int SpawnCheck;

    /// <summary>
    /// Position of this army in GpuArmies, set by CreateGPUArmy. It indexes AllArmies and the kill
    /// and death slots of KillCounts.
    /// </summary>
    public int MyArmyIndex;
    GPUArmy ga;
    public static float FarthestArmies;
    /// <summary>
    /// Debug switch. Setting it makes the next Update read all units back from the GPU and count
    /// the living ones on team TeamCheck.
    /// </summary>
    public bool CheckForAliveAi;
    public int TeamCheck;
    public bool DebugAliveAis;
    public int AliveAi;
    public List<GPUAi> DebugAis;
    float NextEnemyDistance;
    int nextarmy;
    int nextenemy;
    float TestDistance1;
    public Vector3 ArmyForward;
    Vector3 NewMove;
    bool found;
    int ArmyState;
    float MyDelta;
    bool ResetDelta;

    /// <summary>
    /// Gives myarmy a shared CharacterRenderer3 for prefabname. It reuses the first cached entry
    /// with that name, or instantiates the prefab from Resources and caches it, so every army with
    /// the same name shares one renderer.
    /// </summary>
    public static void LoadPrefab(string prefabname,Army myarmy)
    {
        if (LoadedCharacters == null)
        {
            LoadedCharacters = new List<LoadedCharacter>();
        }
        bool Load = false;
       
        for (int i = 0; i < LoadedCharacters.Count; i++)
        {
            if (!Load)
            {
                if(LoadedCharacters[i].PrefabName == prefabname)
                {
                    Load = true;
                    myarmy.CharacterMesh = LoadedCharacters[i].Loaded;
                }
            }
        }


        if (!Load)
        {
            LoadedCharacter newLoad = new LoadedCharacter();

            newLoad.PrefabName = prefabname;
            newLoad.Loaded = Instantiate(Resources.Load(prefabname) as GameObject).GetComponent<CharacterRenderer3>();
            // The new instance is placed at a random point with x and z in [0, 1000) and y in
            // (-1000, 0].
            newLoad.Loaded.transform.position = new Vector3(UnityEngine.Random.value * 1000, UnityEngine.Random.value * -1000, UnityEngine.Random.value * 1000);
            myarmy.CharacterMesh = newLoad.Loaded;

            LoadedCharacters.Add(newLoad);
        }
    }

    /// <summary>
    /// Cache entry pairing a Resources path with the renderer instantiated from it.
    /// </summary>
    public class LoadedCharacter
    {
        public string PrefabName;
        public CharacterRenderer3 Loaded;
    }

    /// <summary>
    /// Cache entry keyed by the asset reference. Loaded is the single scene copy shared by every
    /// army that names that asset.
    /// </summary>
    public class LoadedProjectile
    {
        public ProjectileSettings Prefab;
        public ProjectileSettings Loaded;
    }

    /// <summary>
    /// Army count that AllArmies was last allocated for. Both SetArmyData and RunGpuAi compare
    /// against it before reallocating.
    /// </summary>
    public static int lastarmycount = 0;
    /// <summary>
    /// One entry per unit of this army: x is its index in AllGpuAi, and y is its index among the
    /// units spawned into CharacterMesh.
    /// </summary>
    List<Vector2> SpawnedAi;

    public int TotalAi = 0;

    /// <summary>
    /// Start and end frames of the strafe clips, sent only when StrafeDodge is on.
    /// </summary>
    Vector2 StrafeRight, StrafeLeft, StrafeBack;
    [HideInInspector]
    public Vector2 FallAnim, TumbleAnim,GetUpAnim;

    public int yoyo()
    {
        return 1;
    }
    public static List<LoadedCharacter> LoadedCharacters;
    public static List<LoadedProjectile> LoadedProjectiles;
    /// <summary>
    /// Returns one shared instance per projectile asset, comparing by reference. Armies that name
    /// the same asset get the same copy, so changes such as the NoGore zeroing reach all of them.
    /// </summary>
    public static ProjectileSettings LoadProjectile(ProjectileSettings prefab)
    {
        if(LoadedProjectiles == null)
        {
            LoadedProjectiles = new List<LoadedProjectile>();
        }
        bool Load = false;
        for (int i = 0; i < LoadedProjectiles.Count; i++)
        {
            if (!Load)
            {
                if(LoadedProjectiles[i].Prefab == prefab)
                {
                    Load = true;
                    return LoadedProjectiles[i].Loaded;
                }
            }
        }


        if (!Load)
        {
            LoadedProjectile newLoad = new LoadedProjectile();

            newLoad.Prefab = prefab;
            newLoad.Loaded = Instantiate(prefab.gameObject).GetComponent<ProjectileSettings>();
            LoadedProjectiles.Add(newLoad);
            return newLoad.Loaded;
        }
        return null;
    }
    /// <summary>
    /// Looks up a cached renderer by prefab name. It returns null when nothing matches, and creates
    /// the empty cache first if needed.
    /// </summary>
    CharacterRenderer3 CheckForCharacter(string charactername)
    {
        if (LoadedCharacters == null)
        {
            LoadedCharacters = new List<LoadedCharacter>();
        }
        else
        {
            for (int i = 0; i < LoadedCharacters.Count; i++)
            {
                if (LoadedCharacters[i].PrefabName == charactername)
                {
                    return LoadedCharacters[i].Loaded;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Prepares per-army buffers and shared placeholders before any Start runs, so Start,
    /// CreateGPUArmy and RunGpuAi find non-null buffers to bind.
    /// </summary>
    private void Awake()
    {
        if (AiDamage == null)
        {
            Debug.Log("...............Refreshing ai damages " + transform.name);
            // Single-int placeholder until SetAll allocates one int per unit.
            AiDamage = new ComputeBuffer(1, 4);
            int[] Empty = new int[1];
            AiDamage.SetData(Empty);
        }

        MyDelta = 0.01f;
        newmat = Matrix4x4.identity;
        WeightRatio = 180 / Weight;
        if (CustomAreaSpawners.Length != 0)
        {
            AreaSpawning = true;
        }
        GameClosed = false;
        NoBlood = ThreadManager.NoGore;
        if (BloodParticle != null)
        {
            // An asset reference has no scene, so its scene name is null. Only such references are
            // swapped for the shared instantiated copy; objects already in the scene are kept.
            if (BloodParticle.gameObject.scene.name == null)
            {
                BloodParticle = LoadProjectile(BloodParticle);
            }
            // Writes to the shared copy, so every army using this blood particle loses its splat
            // and volume.
            if (ThreadManager.NoGore)
            {
                BloodParticle.BloodSplatAdd = 0;
                BloodParticle.BloodVolumeAdd = 0;
            }
        }
        if (SpawnParticleOnDeath != null)
        {
            if (SpawnParticleOnDeath.gameObject.scene.name == null)
            {
                SpawnParticleOnDeath = LoadProjectile(SpawnParticleOnDeath);
            }
        }

        if (CharacterMesh == null)
        {
            CharacterMesh = CheckForCharacter(PrefabName);
            if (CharacterMesh == null)
            {
                // CheckForCharacter has already created LoadedCharacters when it was null, so the
                // Add below always has a list.
                CharacterMesh = Instantiate(Resources.Load(PrefabName) as GameObject).GetComponent<CharacterRenderer3>();
                LoadedCharacter newLoad = new LoadedCharacter();

                newLoad.PrefabName = PrefabName;
                newLoad.Loaded = CharacterMesh;

                LoadedCharacters.Add(newLoad);
            }
        }
        // Every Awake clears selectid, so the next Start to run reserves a fresh set of selection
        // and HP slots.
        selectid = 0;
        if(KillCounts == null)
        {
            // 500 ints, which matches the 2000 bytes RequestKillCounts reads back.
            KillCounts = new ComputeBuffer(500, 4);
            int[] Empty = new int[500];
            KillCounts.SetData(Empty);
        }



        connects = new Vector4[10];
        connects[0] = new Vector4(1, 0, 0, 0);
        connects[1] = new Vector4(-1, 0, 0, 0);
        connects[2] = new Vector4(0, 1, 0, 0);
        connects[3] = new Vector4(0, -1, 0, 0);
        connects[4] = new Vector4(1, 1, 0, 0);
        connects[5] = new Vector4(-1, 1, 0, 0);
        connects[6] = new Vector4(1, -1, 0, 0);
        connects[7] = new Vector4(-1, -1, 0, 0);
        // One-element placeholder so kernels can be bound before SetAll builds the full buffer.
        if (AllAi == null)
        {
            AllAi = NewArmyBuffer(1);
        }

        scounter = 0;
        // Runs in the rider's Awake. The mount's health therefore becomes its own MaxHealth plus
        // the rider's, e.g. 100 + 100 = 200.
        if (Mount != null)
        {
            Mount.MountState = 2;
            MountState = 1;
        }
        if (Mount != null)
        {
            Mount.Team = Team;
            Mount.HoldPosition = HoldPosition;
            Mount.MaxHealth += MaxHealth;
        }

        // Fallback buffers bound to kernel 1 when the army has no projectile or particle buffers
        // of its own. Each army allocates its own pair.
        ProjectilesAdd = new ComputeBuffer(1000, 52);
        CountAdd = new ComputeBuffer(1, 4);
        AiCompute = GpuAiCompute;
        // A ComputeBuffer needs at least one element, so an empty colour channel gets a
        // one-element buffer that still binds. A filled channel gets a buffer of its length, 16
        // bytes per Color.
        if (ColorChannel1.Length == 0)
        {
            cols1 = new ComputeBuffer(1, 16);

        }
        if (ColorChannel2.Length == 0)
        {
            cols2 = new ComputeBuffer(1, 16);

        }
        if (ColorChannel1.Length != 0)
        {
            cols1 = new ComputeBuffer(ColorChannel1.Length, 16);
        }
        if (ColorChannel2.Length != 0)
        {
            cols2 = new ComputeBuffer(ColorChannel2.Length, 16);
        }
        if (ColorChannel1.Length != 0)
        {
            cols1.SetData(ColorChannel1);
        }
        if (ColorChannel2.Length != 0)
        {
            cols2.SetData(ColorChannel2);
        }



        ArmyForward = transform.forward;


        Spawn = true;
    }
    /// <summary>
    /// Copies this army's settings and its reel ranges into a GPUArmy, appends it to GpuArmies and
    /// uploads every army. It needs SetAn and the attack-speed loop in Start to have run first.
    /// </summary>
    void CreateGPUArmy()
    {
        GPUArmy army = new GPUArmy();
        //Stats
        
        army.WeightFactor = WeightRatio;

        army.MyState = 0;
        army.Damage = Damage;
        army.Team = Team;
        //MAx health
        army.MaxHealth = MaxHealth;
        //Attackrange
        army.AttackRange = AttackRange;

        // Scales with GridSpace: GridSpace 1 gives 0.7, and 2 gives 1.4. Width below is GridSpace
        // - 1, so 1 gives 0.
        army.CollisionSize = 0.7f * GridSpace;


        //ChargeAttackRange
        if (Animations.ChargeAttacks.Length != 0)
        {
            // Without charge-attack clips, the charge range falls back to the normal attack range.
            army.ChargeAttackRange = ChargeAttackRange;
        }
        else
        {
            army.ChargeAttackRange = AttackRange;
        }

        //AttackSpeed
        army.AttackSpeed = AttackSpeed;
        
        // Reads index 0, so Animations.Attacks must list at least one clip.
        army.AnimAttackSpeed = Animations.CalculatedAttackSpeed[0];

        //AttackBreaktime;
        army.AttackBreakTime = AttackBreakTime;

        //MoveAcc;
        army.MoveAcceleration = MoveAcceleration;

        //WalkSpeed;
        army.WalkSpeed = WalkSpeed;

        //RunSpeed;
        army.JogSpeed = JogSpeed;
        army.RunSpeed = RunSpeed;




        army.Idle = Animations.IdleV;
        army.IdleCombat = Animations.IdleCombatV;
        army.Death = Animations.DeathsV;

        army.Walk = Animations.WalkV;
        army.Attack = Animations.AttackV;
        army.Jog = Animations.JogkV;
        army.Run = Animations.RunV;
        army.AttackRunAnimSpeed = Animations.CalculatedChargeAttackSpeed;
        army.AttackRunTimeSpeed = AttackSpeed;
        army.BlockProjectileChance = BlockProjectileChance;
        army.BlockProjectileForce = BlockProjectileForce;
        army.ChargeAttack = Animations.ChargeAttackV;
        army.AttackRunSpeed = ChargeAttackSpeed;
        army.RunSpeedMult = Animations.RunSpeedMult;
        army.WalkSpeedMult = Animations.WalkSpeedMult;
        army.JogSpeedMult = Animations.JogSpeedMult;
        army.IdleSpeedMult = Animations.IdleSpeedMult;
        army.Width = GridSpace - 1;
        // Stays 0 unless the projectile deals splash on hit, in which case it carries that splash
        // registration id.
        army.ProjIndex = 0;
        if(Projectile != null)
        {
            if (Projectile.SplashDamageOnHit)
            {
                army.ProjIndex = ThreadManager.RegisterSplashId(SplashDamage, Team, HitForce, SplashDamageArea);
            }
        }
        else
        {
            if (SplashDamage > 0)

            {
                // Armies without a projectile keep their splash id in the SplashId field instead,
                // which kernel 12 receives.
                SplashId = ThreadManager.RegisterSplashId(SplashDamage, Team, HitForce, SplashDamageArea);
                Debug.Log("SPPPPLLLLLASSSSSSSHHHHH  IIIIDDDDD IS " + SplashId + " " + transform.name);
            }
        }

        


        // Inspector value is a percentage: 25 becomes 0.25.
        army.BlockChance = BlockChance * 0.01f;
        army.BlockTime = BlockTime;

        CharacterSetup3 c = CharacterMesh.GetComponent<CharacterSetup3>();


        // Block clip keyframes divided by BlockTime: 20 keyframes with BlockTime 0.5 give 40.
        army.BlockSpeed = (1f / BlockTime) * c.MeshData.Animations[Animations.Block].KeyFrames;

        army.Block = Animations.BlockV;






        //ONLOAD Setup only

        if (GpuArmies == null)
        {
            GpuArmies = new List<GPUArmy>();
        }
        GpuArmies.Add(army);
        // MyArmyIndex is fixed here by registration order, which follows the order in which the
        // armies' Start methods run.
        MyArmyIndex = GpuArmies.Count - 1;
        // Uploads the whole list, so other armies' entries are rewritten too.
        SetArmyData();


    }


  

    /// <summary>
    /// Builds the animation reel. The clips of each group are copied into AnimReel back to back as
    /// frame ranges, and each group's (start, count) is stored in its ...V field for CreateGPUArmy.
    /// It also records strafe and fall clips and grows the projectile pool.
    /// </summary>
    void SetAn()
    {
        //Lod0  Setup only

        if (Projectile != null)
        {
            float much= ((AttackRange / 500) * ArmyCount);
          
            // Pool growth is ArmyCount plus (AttackRange / 500 * ArmyCount) * BurstCount /
            // (AttackSpeed + AttackBreakTime / 2), truncated. With the defaults and 1000 units:
            // 1000 + 2.4 / 1.9 = 1001.26, which adds 1001.
            Projectile.PoolCount +=(int)(ArmyCount + (much * BurstCount) * (1f/(AttackSpeed+(AttackBreakTime*0.5f))));
        }
        CharacterSetup3 cs = CharacterMesh.gameObject.GetComponent<CharacterSetup3>();


        AnimReel = new List<Vector2>();


        int ReelStart = 0;
        int ReelCount = 0;


        for (int i = 0; i < Animations.Idle.Length; i++)
        {
            ReelCount++;
            AnimReel.Add(new Vector2(cs.MeshData.Animations[Animations.Idle[i]].StartFrame, cs.MeshData.Animations[Animations.Idle[i]].EndFrame));
        }


        // Example with 2 idles, 3 attacks, 1 charge and 2 deaths: Idle (0,2), IdleCombat (2,1),
        // Walk (3,1), Jog (4,1), Run (5,1), Block (6,1), Attack (7,3), ChargeAttack (10,1), Deaths
        // (11,2), for 13 reel entries. Setting ReelStart to ReelCount works only because ReelStart
        // was 0.
        Animations.IdleV = new Vector2(ReelStart, ReelCount);
        ReelStart = ReelCount;
        ReelCount = 0;
     


        AnimReel.Add(new Vector2(cs.MeshData.Animations[Animations.IdleCombat].StartFrame, cs.MeshData.Animations[Animations.IdleCombat].EndFrame));
        Animations.IdleCombatV = new Vector2(ReelStart, 1);
        ReelStart += 1;
        ReelCount = 0;

        AnimReel.Add(new Vector2(cs.MeshData.Animations[Animations.Walk].StartFrame, cs.MeshData.Animations[Animations.Walk].EndFrame));
        Animations.WalkV = new Vector2(ReelStart, 1);
        ReelStart += 1;
        ReelCount = 0;

        AnimReel.Add(new Vector2(cs.MeshData.Animations[Animations.Jog].StartFrame, cs.MeshData.Animations[Animations.Jog].EndFrame));
        Animations.JogkV = new Vector2(ReelStart, 1);
        ReelStart += 1;
        ReelCount = 0;

        AnimReel.Add(new Vector2(cs.MeshData.Animations[Animations.Run].StartFrame, cs.MeshData.Animations[Animations.Run].EndFrame));
        Animations.RunV = new Vector2(ReelStart, 1);
        ReelStart += 1;
        ReelCount = 0;

       
        AnimReel.Add(new Vector2(cs.MeshData.Animations[Animations.Block].StartFrame, cs.MeshData.Animations[Animations.Block].EndFrame));
    
        Animations.BlockV = new Vector2(ReelStart, 1);
        ReelStart += 1;

        ReelCount = 0;

        for (int i = 0; i < Animations.Attacks.Length; i++)
        {
            ReelCount++;
            AnimReel.Add(new Vector2(cs.MeshData.Animations[Animations.Attacks[i]].StartFrame, cs.MeshData.Animations[Animations.Attacks[i]].EndFrame));
        }
        Animations.AttackV = new Vector2(ReelStart, ReelCount);
        ReelStart += ReelCount;
        ReelCount = 0;

        
        for (int i = 0; i < Animations.ChargeAttacks.Length; i++)
        {
            ReelCount++;
            AnimReel.Add(new Vector2(cs.MeshData.Animations[Animations.ChargeAttacks[i]].StartFrame, cs.MeshData.Animations[Animations.ChargeAttacks[i]].EndFrame));
        }
        Animations.ChargeAttackV = new Vector2(ReelStart, ReelCount);
        ReelStart += ReelCount;
        ReelCount = 0;


        for (int i = 0; i < Animations.Deaths.Length; i++)
        {
            ReelCount++;
            AnimReel.Add(new Vector2(cs.MeshData.Animations[Animations.Deaths[i]].StartFrame, cs.MeshData.Animations[Animations.Deaths[i]].EndFrame));
        }
        Animations.DeathsV = new Vector2(ReelStart, ReelCount);
        // 8 bytes per entry, matching the Vector2 frame pairs.
        Reel = new ComputeBuffer(AnimReel.Count, 8);
        Reel.SetData(AnimReel);


        StrafeLeft.x = cs.MeshData.Animations[Animations.strafeLeft].StartFrame;
        StrafeLeft.y = cs.MeshData.Animations[Animations.strafeLeft].EndFrame;

        StrafeRight.x = cs.MeshData.Animations[Animations.strafeRight].StartFrame;
        StrafeRight.y = cs.MeshData.Animations[Animations.strafeRight].EndFrame;

        StrafeBack.x = cs.MeshData.Animations[Animations.strafeBack].StartFrame;
        StrafeBack.y = cs.MeshData.Animations[Animations.strafeBack].EndFrame;


        // The fall, tumble and get-up frames are read only when a fall clip exists; otherwise
        // NoFall tells the kernels to skip falling.
        if (cs.MeshData.FallAnimation.Clip != null)
        {
            FallAnim.x = cs.MeshData.FallAnimation.StartFrame;
            FallAnim.y = cs.MeshData.FallAnimation.EndFrame;
            TumbleAnim.x = cs.MeshData.TumbleAnimation.StartFrame;
            TumbleAnim.y = cs.MeshData.TumbleAnimation.EndFrame;
            GetUpAnim.x = cs.MeshData.FallGetUp.StartFrame;
            GetUpAnim.y = cs.MeshData.FallGetUp.EndFrame;
        }
        else
        {
            NoFall = true;
        }
    }

    /// <summary>
    /// Runs the setup that needs every Awake finished: shared projectile instances, team
    /// registration, selection slots, attack speeds, the reel and the GPUArmy record.
    /// </summary>
    void Start()
    {

        if(Projectile != null)
        {
            if(Projectile.gameObject.scene.name == null)
            {
                Projectile = LoadProjectile(Projectile);
                if (ThreadManager.NoGore)
                {
                    Projectile.BloodSplatAdd = 0;
                    Projectile.BloodVolumeAdd = 0;
                }
            }
        }
        getfarthest = true;
        ThreadManager.AddTeam(this);
        if (selectid == 0)
        {
            // Only the first army to start reserves these shared slots; selectid stays non-zero
            // afterwards (the slots start at 200) until OnDestroy resets it.
            AttackStateIndex = GetCountSlot();

            selectid = GetCountSlot();
            AvHpIndex = GetCountSlot();


        }
        // Consumed by the first Update, which links enemies and sets NewArmy.
        SetAnims = true;

        if (SpawnedAi == null)
        {
            SpawnedAi = new List<Vector2>();
        }

        if (AllGpuAi == null)
        {
            AllGpuAi = new List<GPUAi>();
        }

        Animations.CalculatedAttackSpeed = new float[Animations.Attacks.Length];


        CharacterSetup3 cs = CharacterMesh.GetComponent<CharacterSetup3>();

        for (int i = 0; i < Animations.Attacks.Length; i++)
        {
            // Attack clip keyframes divided by AttackSpeed: 30 keyframes at 1.5 give 20.
            Animations.CalculatedAttackSpeed[i] = (1f / AttackSpeed) * cs.MeshData.Animations[Animations.Attacks[i]].KeyFrames;
        }
        if (Animations.ChargeAttacks.Length != 0)
        {
            // Only the first charge-attack clip sets the charge speed.
            Animations.CalculatedChargeAttackSpeed = (1f / ChargeAttackSpeed) * cs.MeshData.Animations[Animations.ChargeAttacks[0]].KeyFrames;
        }
        sttimer = 0;
        // SetAn must run before CreateGPUArmy, because CreateGPUArmy copies the reel ranges that
        // SetAn fills.
        SetAn();
        CreateGPUArmy();
    }

    /// <summary>
    /// Links two armies as enemies both ways; the Contains checks keep either list free of
    /// duplicates.
    /// </summary>
    void AddEnemy(Army army)
    {
        if (!army.Enemies.Contains(this))
        {
            army.Enemies.Add(this);
        }
        if (!Enemies.Contains(army))
        {
            Enemies.Add(army);
        }
    }


    /// <summary>
    /// Records one unit: it adds a character to the renderer, builds its GPUAi with full health and
    /// this army's index, and appends it to AllGpuAi and SpawnedAi. It also raises the pending
    /// counters that make SetAll and RunGpuAi rebuild their buffers.
    /// </summary>
    public void SpawnAi(Vector3 Position, Quaternion Rotation, bool HasMount, int mount)
    {
        Remaining++;
        CharacterMesh.SpawnCharacter(Position, Rotation);
        // The renderer count after this increment, minus 1, is the new unit's renderer index
        // stored in SpawnedAi.y.
        CharacterMesh.spawnAiCount++;
        GPUAi newac = new GPUAi();
        newac.Health = MaxHealth;
        newac.LastAiAndSettle = 0;
        newac.HasDamaged = 0;
        newac.EnemyDistance = 999999;
        newac.AttackTimer = 0;

        newac.CurrentMove = Vector2.one * 0.01f;
        newac.State = 0;
        newac.CurrentGrid = new Vector2();
        newac.SendState = 0;
        newac.Army = MyArmyIndex;
        // Each unit takes the next slot of the shared random table. With 100 values, rndtrack
        // climbs to 90 and then wraps to 1, so once it is in range RandomValue stays within 2 to
        // 91.
        newac.RandomValue = ThreadManager.rndtrack + 1;
        newac.CurrentEnemy = -1;

        newac.Position = new Vector2(Position.x, Position.z);
        newac.EnemyVisible = 0;
        newac.VisionCount = 0;
        newac.AttackTimer = 0f;
        newac.Height = -9999;
        newac.CurrentSound = new Vector2();
        newac.PhysicsForce = Vector3.zero;
      

        if (ThreadManager.rndtrack < ThreadManager.RandomValues.Length - 10)
        {
            ThreadManager.rndtrack++;
        }
        else
        {
            ThreadManager.rndtrack = 1;
        }
        if (AllGpuAi == null)
        {
            AllGpuAi = new List<GPUAi>();
        }
        // SpawnCheck makes this army rebuild MyAi; SpawnCheckWorld makes SetAll rebuild AllAi.
        SpawnCheck++;
        SpawnCheckWorld++;
        if (AreaSpawning)
        {
            for (int i = 0; i < CustomAreaSpawners.Length; i++)
            {
                // This unit's index is SpawnedAi.Count, since it is added below, so each custom
                // spawner places the unit it names.
                if (CustomAreaSpawners[i].AiIndex == SpawnedAi.Count)
                {
                    Debug.Log("AI SPAWNED IN SPECIFIED POSITION...........................................................");
                    newac.Position = new Vector2(CustomAreaSpawners[i].SpawnPosition.position.x, CustomAreaSpawners[i].SpawnPosition.position.z);

                }
            }
        }
        AllGpuAi.Add(newac);
        // The unit's global index is its position in AllGpuAi, which grows with every army's
        // spawns.
        SpawnedAi.Add(new Vector2(AllGpuAi.Count-1, CharacterMesh.spawnAiCount - 1));

        TotalAi++;
        GlobalTotalAi++;
    }

    #region SetData
    /// <summary>
    /// Returns a new gpu buffer for Ai specifically from GpuAI struct
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    public static ComputeBuffer NewArmyBuffer(int count)
    {
        // 96 bytes is the size of GPUAi (sixteen 4-byte scalars plus four Vector2s and a Vector3),
        // so any field added to the struct must change this stride.
        return new ComputeBuffer(count, 96);
    }
    /// <summary>
    /// Sets a buffer without limitations.
    /// </summary>
    /// <param name="computeBuffer"></param>
    /// <param name="Data"></param>
    /// <param name="MaxSizePer"></param>
    public static void SetBufferLarge(ref ComputeBuffer computeBuffer, System.Array Data, int MaxSizePer)
    {
        computeBuffer.SetData(Data);
    }
    #endregion
    #region UpdateGPU

    /// <summary>
    /// Rebuilds the shared unit buffers after spawning. It reallocates AllAi and uploads AllGpuAi,
    /// recreates the AiHalfProps volume, and zeroes a fresh AiDamage with one int per unit. It does
    /// nothing until some unit has spawned since the last rebuild.
    /// </summary>
    public static void SetAll()
    {
        if (SpawnCheckWorld > 0)
        {
            Debug.Log("Preparing to set all ai " + SpawnCheckWorld);

            GenerateColors = true;

            if (AllAi != null)
            {
                AllAi.Dispose();
            }


            AllAi = NewArmyBuffer(AllGpuAi.Count);
           


            // Smallest square that holds every unit: 1000 units give 31 + 1 = 32, a 32 x 32 slice
            // of 1024 texels.
            renderstateres = (int)Mathf.Sqrt(AllGpuAi.Count) + 1;

            if (AiHalfProps != null)
            {
                Destroy(AiHalfProps);
            }
            AiHalfProps = new RenderTexture(renderstateres, renderstateres, 0, RenderTextureFormat.ARGBHalf);
            AiHalfProps.dimension = TextureDimension.Tex3D;
            // Six slices of that square, stored as a random-write 3D half-float texture.
            AiHalfProps.volumeDepth = 6;

            AiHalfProps.enableRandomWrite = true;
            AiHalfProps.Create();

            Debug.Log("Setting all world gpu ai " + SpawnCheckWorld);
            SetBufferLarge(ref AllAi, AllGpuAi.ToArray(), 500);

            if (AiDamage != null)
            {
                AiDamage.Dispose();
            }
            AiDamage = new ComputeBuffer(AllGpuAi.Count, 4);
            int[] newdamages = new int[AllGpuAi.Count];
            AiDamage.SetData(newdamages);



            Debug.Log("COMPLETE ");
            SpawnCheckWorld = 0;
        }
    }

    #region SETGPUCOLS

    /// <summary>
    /// Binds this army's units, colour channels and the renderer's BoneOffs texture to kernel 3,
    /// which receives the shared random values, and dispatches it over SpawnedAi.
    /// </summary>
    public void Gpucolors()
    {

        GpuAiCompute.SetInt("colcount1", ColorChannel1.Length);
        GpuAiCompute.SetInt("colcount2", ColorChannel2.Length);
        if (CharacterMesh.BoneOffs != null)
        {
            GpuAiCompute.SetInt("XRes", CharacterMesh.BoneOffs.width);
        }
        GpuAiCompute.SetInt("Max", SpawnedAi.Count);
        GpuAiCompute.SetBuffer(3, "aigroup", MyAi);
        GpuAiCompute.SetBuffer(3, "RandomValues", ThreadManager.RandomValBuffer);
        GpuAiCompute.SetTexture(3, "Cols", CharacterMesh.BoneOffs);
        GpuAiCompute.SetTexture(1, "Cols", CharacterMesh.BoneOffs);


        GpuAiCompute.SetBuffer(3, "Colors1", cols1);
        GpuAiCompute.SetBuffer(3, "Colors2", cols2);
        GpuAiCompute.SetBuffer(3, "ai", AllAi);
        // SpawnedAi.Count / 32 is integer division, so CeilToInt has nothing to round and the +1
        // covers the remainder: 100 units give 3 + 1 = 4 groups.
        GpuAiCompute.Dispatch(3, Mathf.CeilToInt(SpawnedAi.Count / 32) + 1, 1, 1);

    }
    #endregion
    #region SetShapes&Cancel
    /// <summary>
    /// Runs kernel 4 over every unit of every army with CancelOrder on and the given order id.
    /// </summary>
    public static void CancelOrder(int order)
    {
        AiCompute.SetBuffer(4, "ai", AllAi);
        AiCompute.SetBuffer(4, "army", AllArmies);
        AiCompute.SetTexture(4, "HalfProps", AiHalfProps);
        AiCompute.SetInt("OrderCancel", order);
        AiCompute.SetBool("CancelOrder", true);
        AiCompute.SetBuffer(4, "KillCounts", KillCounts);
        // 32 units per group: 1000 units give 32 groups.
        AiCompute.Dispatch(4, Mathf.CeilToInt(GlobalTotalAi / 32f), 1, 1);
    }
    /// <summary>
    /// Select Ai based on team
    /// </summary>
    public static void SelectAi(int team, int orderid,Vector2 BoxPos,Vector2 BoxScale)
    {
        AiCompute.SetBuffer(4, "SelectRender", Selectionrender.IdBuff);
        AiCompute.SetBuffer(4, "KillCounts", KillCounts);
        AiCompute.SetBuffer(5, "KillCounts", KillCounts);
        AiCompute.SetInt("selectid", selectid);
        AiCompute.SetInt("AverageHpIndex", AvHpIndex);
        // Kernel 5 runs as a single group before kernel 4, with the selectid and AverageHpIndex
        // slots of KillCounts bound.
        AiCompute.Dispatch(5, 1, 1, 1);

        AiCompute.SetBool("CancelOrder", false);
        AiCompute.SetBuffer(4, "ai", AllAi);
        AiCompute.SetInt("TeamSelected", team);
        AiCompute.SetBuffer(4, "army", AllArmies);
        AiCompute.SetTexture(4, "HalfProps", AiHalfProps);
        AiCompute.SetInt("CurrentOrder", orderid);
        // Needs a camera tagged MainCamera; its axes, field of view in radians, near plane and the
        // screen size go with the box to kernel 4.
        AiCompute.SetVector("CamForward", Camera.main.transform.forward);
        AiCompute.SetVector("CamRight", Camera.main.transform.right);
        AiCompute.SetVector("CamUp", Camera.main.transform.up);
        AiCompute.SetFloat("CamFov", Camera.main.fieldOfView*Mathf.Deg2Rad);

        AiCompute.SetVector("boxpos", BoxPos);
        AiCompute.SetVector("boxscale", BoxScale);

        AiCompute.SetVector("Dimension",new Vector2(Screen.width, Screen.height));

        AiCompute.SetFloat("nearrend", Camera.main.nearClipPlane);

        AiCompute.Dispatch(4, Mathf.CeilToInt(GlobalTotalAi / 32f), 1, 1);
    }
    #endregion
    #region SetArmyData
    /// <summary>
    /// Uploads GpuArmies to AllArmies. It allocates a new 192-byte-stride buffer only when the army
    /// count differs from lastarmycount.
    /// </summary>
    public static void SetArmyData()
    {

        if (lastarmycount != GpuArmies.Count)
        {
            if (AllArmies != null)
            {
                AllArmies.Dispose();
            }
            AllArmies = new ComputeBuffer(GpuArmies.Count, 192);
            Debug.Log("Created army buffer success");
            lastarmycount = GpuArmies.Count;
        }
        AllArmies.SetData(GpuArmies);
    }

    #endregion
    /// <summary>
    /// Runs this army's frame on the GPU. After a spawn or a new army, a call only rebuilds MyAi;
    /// otherwise it binds settings and shared buffers and dispatches kernel 8, then 0, 1, 6 and 7.
    /// Nothing happens until GpuArmies exists and CharacterMesh has a MatrixBuffer.
    /// </summary>
    public void RunGpuAi()
    {
        // Keeps this army's reference to the current shared texture so OnDestroy can release it
        // too.
        if (aiHalfProps == null)
        {
            aiHalfProps = AiHalfProps;
        }

        GpuAiCompute.SetFloat("atcross", AttackCrossFadeMult);
        bool ReInit = false;
        if (GpuArmies != null)
        {
            if (CharacterMesh.MatrixBuffer != null)
            {
                // Any of three triggers rebuilds MyAi: this army spawned units, any army was
                // added, or SpawnedAi changed size since the last build.
                if (SpawnCheck > 0 || NewArmy || lastscount != SpawnedAi.Count)
                {
                    lastscount = SpawnedAi.Count;
                    NewArmy = false;
                    if (MyAi != null)
                    {
                        MyAi.Dispose();
                    }
                    if (SpawnedAi.Count > 0)
                    {
                        MyAi = new ComputeBuffer(SpawnedAi.Count, 8);
                        SetBufferLarge(ref MyAi, SpawnedAi.ToArray(), 4000);
                        SpawnCheck = 0;

                        if (lastarmycount != GpuArmies.Count)
                        {
                            if (AllArmies != null)
                            {
                                AllArmies.Dispose();
                            }
                            AllArmies = new ComputeBuffer(GpuArmies.Count, 192);
                            Debug.Log("Created army buffer success");
                            lastarmycount = GpuArmies.Count;
                        }
                        // A rebuild call dispatches none of the movement kernels; the next call
                        // does.
                        ReInit = true;
                    }
                }

                if (!ReInit)
                {

                    GpuAiCompute.SetFloat("FightingSoundMult", FightingSoundMult);
                    // 0, 1 and 2 select the no-fight, sword and gun ids; other values leave
                    // whatever FightingSound was last set on the shader.
                    if (BackGroundSounds == 0)
                    {
                        GpuAiCompute.SetInt("FightingSound", ThreadManager.NoFightId);
                    }
                    if (BackGroundSounds == 1)
                    {
                        GpuAiCompute.SetInt("FightingSound", ThreadManager.SwordFightId);
                    }
                    if (BackGroundSounds == 2)
                    {
                        GpuAiCompute.SetInt("FightingSound", ThreadManager.GunFightId);
                    }
                   
                    if (StrafeDodge)
                    {
                        GpuAiCompute.SetInt("EnableStrafe", 1);
                        GpuAiCompute.SetFloat("StrafeSpeed", Animations.StrafeSpeedMult);
                        GpuAiCompute.SetVector("StrafeRight", StrafeRight);
                        GpuAiCompute.SetVector("StrafeLeft", StrafeLeft);
                        GpuAiCompute.SetVector("StrafeBack", StrafeBack);

                    }
                    else
                    {
                        GpuAiCompute.SetInt("EnableStrafe", 0);
                    }
                    if (TestOrder)
                    {
                        if (UseLatestTarget)
                        {
                            OrderTest = Target.LatestTarg;
                        }
                        GpuAiCompute.SetInt("NavOrderTest", OrderTest);

                    }
                    else
                    {
                        GpuAiCompute.SetInt("NavOrderTest", -1);
                    }
                    GpuAiCompute.SetVectorArray("directions", connects);

                    GPUArmy setArmy = GpuArmies[MyArmyIndex];
                

                    GpuAiCompute.SetBool("Vehicle", Vehicle);
                    GpuAiCompute.SetFloat("HitForce", HitForce);
                    GpuAiCompute.SetBool("NoFall", NoFall);
                    if (!NoFall)
                    {
                        GpuAiCompute.SetVector("FallAnim", new Vector4(FallAnim.x, FallAnim.y, 0, 0));
                        GpuAiCompute.SetFloat("FallAnimSpeed", FallAnimSpeedMult);
                        GpuAiCompute.SetVector("TumbleAnim", new Vector4(TumbleAnim.x, TumbleAnim.y, 0, 0));
                        GpuAiCompute.SetFloat("TumbleAnimSpeed", TumbleAnimSpeedMult);
                        GpuAiCompute.SetVector("GetUpAnim", new Vector4(GetUpAnim.x, GetUpAnim.y, 0, 0));
                        GpuAiCompute.SetFloat("GetUpAnimSpeed", GetUpAnimSpeedMult);
                    }
                    // MyDelta is the time since the last completed call. Update zeroes it after
                    // each one, so at 60 fps with a call every third frame it is about 0.05, and
                    // it never goes above 0.3.
                    GpuAiCompute.SetFloat("Delta", Mathf.Min(0.3f, MyDelta));
                    GpuAiCompute.SetMatrix("newmat", newmat);
                    GpuAiCompute.SetTexture(0, "GroundSamp", NavGrid.GroundDepthTex);
                    GpuAiCompute.SetTexture(1, "GroundSamp", NavGrid.GroundDepthTex);


                    GpuArmies[MyArmyIndex] = setArmy;

                    if (SuicidePile)
                    {
                        GpuAiCompute.SetInt("suicidepile", 2);
                    }
                    else
                    {
                        GpuAiCompute.SetInt("suicidepile", 0);
                    }
                    GpuAiCompute.SetInt("teamcheck", Team);
                    if (ArmyCount > 10)
                    {
                        GpuAiCompute.SetInt("searchmlt", VisionAlertness);
                    }
                    else
                    {
                        GpuAiCompute.SetInt("searchmlt", 4);
                    }
                    GpuAiCompute.SetInt("searchmlt", VisionAlertness);
                    GpuAiCompute.SetInt("Max", SpawnedAi.Count);
                    GpuAiCompute.SetInt("MountState", MountState);
                    GpuAiCompute.SetBuffer(0, "Colors1", cols1);
                    GpuAiCompute.SetBuffer(0, "Colors2", cols2);
                    GpuAiCompute.SetInt("colcount1", ColorChannel1.Length);
                    GpuAiCompute.SetInt("colcount2", ColorChannel2.Length);

                    GpuAiCompute.SetInt("Order", 2);
                    GpuAiCompute.SetInt("AdditionalOrder", 4);
                    GpuAiCompute.SetInt("RangeTarget", 5);
                    GpuAiCompute.SetInt("RangeTargTime", 6);
                    AiCompute.SetBool("noblood", NoBlood);
                    GpuAiCompute.SetInt("CrowdSoundId", ThreadManager.CrowdSoundId);
                    GpuAiCompute.SetInt("CrowdSmallId", ThreadManager.CrowdSmallId);
                    GpuAiCompute.SetFloat("BlockProjSpeedNerf", BlockProjSpeedNerf);
                    if (FireStrafe)
                    {
                        GpuAiCompute.SetFloat("FireStrafe", 1);
                    }
                    else
                    {
                        GpuAiCompute.SetFloat("FireStrafe", 0);
                    }
                    //Animation Settings
                    GpuAiCompute.SetInt("XRes", CharacterMesh.MeshData.Lods[muzzleFlashIndexLod].RenderStates.width);
                    // Side of the AiHalfProps square that SetAll computed.
                    GpuAiCompute.SetInt("XResArmy", renderstateres);
                    GpuAiCompute.SetTexture(1, "Cols", CharacterMesh.BoneOffs);
                    GpuAiCompute.SetTexture(0, "cols", CharacterMesh.BoneOffs);
                    GpuAiCompute.SetInt("XRes", CharacterMesh.BoneOffs.width);
                    GpuAiCompute.SetInt("IdleTimer", 0);
                    GpuAiCompute.SetInt("AnimTimer", 1);
                    GpuAiCompute.SetInt("State", 2);
                    GpuAiCompute.SetFloat("MaxHealth", MaxHealth);
                    GpuAiCompute.SetFloat("IdleTurnMult", TurnSpeedMlt);
                    GpuAiCompute.SetInt("TeamTarget", 3);

                    GpuAiCompute.SetBuffer(0, "aigroup", MyAi);

                    GpuAiCompute.SetBuffer(8, "aigroup", MyAi);

                    GpuAiCompute.SetTexture(0, "HalfProps", AiHalfProps);
                    GpuAiCompute.SetTexture(1, "HalfProps", AiHalfProps);
                    GpuAiCompute.SetBuffer(0, "Reel", Reel);

                    GpuAiCompute.SetBuffer(0, "RandomValues", ThreadManager.RandomValBuffer);
                    GpuAiCompute.SetBuffer(7, "RandomValues", ThreadManager.RandomValBuffer);
                    GpuAiCompute.SetBuffer(8, "RandomValues", ThreadManager.RandomValBuffer);
                    GpuAiCompute.SetBuffer(0, "ai", AllAi);
                    GpuAiCompute.SetBuffer(8, "ai", AllAi);
                    GpuAiCompute.SetBuffer(0, "Mats", CharacterMesh.MatrixBuffer);
                    GpuAiCompute.SetBuffer(1, "SplashDamages", ThreadManager.SplashBuff);

                    GpuAiCompute.SetBuffer(8, "ai", AllAi);

                    GpuAiCompute.SetBuffer(0, "AnimPlayInfo", CharacterMesh.AnimPlayInfo);
                    GpuAiCompute.SetBuffer(1, "animPlayInfo", CharacterMesh.AnimPlayInfo);

                    GpuAiCompute.SetBuffer(0, "positionlerp", CharacterMesh.PositionLerps);
                    GpuAiCompute.SetBuffer(0, "army", AllArmies);
                    GpuAiCompute.SetBuffer(8, "armywrite", AllArmies);
                    GpuAiCompute.SetTexture(0, "Grid", NavGrid.AiGpuGrid);

                    GpuAiCompute.SetTexture(0, "Ground", NavGrid.GroundDepthTex);

                    GpuAiCompute.SetTexture(1, "ground", NavGrid.GroundDepthTex);
                    GpuAiCompute.SetTexture(7, "Ground", NavGrid.GroundDepthTex);
                    GpuAiCompute.SetTexture(0, "NavDirection", NavGrid.GridNavDirection);
                    GpuAiCompute.SetTexture(0, "NavOrders", NavGrid.NavOrderDirection);
                    GpuAiCompute.SetTexture(0, "NavTexOrder", NavGrid.GridNavOrder);
                    if (NavGrid.GridNav != null)
                    {
                        GpuAiCompute.SetTexture(0, "NavTex", NavGrid.GridNav);
                    }
                    GpuAiCompute.SetFloat("GS", NavGrid.us);
                    GpuAiCompute.SetFloat("GridWidth", (NavGrid.gs * NavGrid.us));
                    GpuAiCompute.SetVector("GridPos", new Vector2(NavGrid.gpos.x, NavGrid.gpos.z));
                    GpuAiCompute.SetBuffer(0, "KillCounts", KillCounts);
                   
                    GpuAiCompute.SetBuffer(1, "KillCounts", KillCounts);
                    GpuAiCompute.SetBuffer(0, "aiDamage", AiDamage);
                    GpuAiCompute.SetBuffer(1, "AiDamage", AiDamage);

                    GpuAiCompute.SetFloat("ExplodeForceMult", ExplodeForceMult);

                    GpuAiCompute.SetFloat("ExHeight", ExplodeHeightOffset);
                    GpuAiCompute.SetFloat("BurstDelay", BurstDelay);
                    GpuAiCompute.SetInt("BurstAmount", BurstCount);
                    GpuAiCompute.SetVector("StartForward", transform.forward.normalized);

                   
                    GpuAiCompute.SetVector("MoveTest", new Vector2(transform.forward.x, transform.forward.z));

                    if (ThreadManager.Teams != null)
                    {
                        GpuAiCompute.SetFloat("teamcount", ThreadManager.Teams.Count);
                    }

                    GpuAiCompute.SetInt("TotalAi", AllGpuAi.Count);
                    GpuAiCompute.SetInt("TotalArmies", GpuArmies.Count);
                    GpuAiCompute.SetInt("RandomCount", ThreadManager.RandomValues.Length);
                    GpuAiCompute.SetInt("GridSpace", GridSpace);
                    GpuAiCompute.SetTexture(0, "WaterLevel", NavGrid.LiquidVolumeFloat);

                    if (VanishOnDeath)
                    {
                        GpuAiCompute.SetInt("DeathVanish", 1);
                    }
                    else
                    {
                        GpuAiCompute.SetInt("DeathVanish", 0);
                    }
                    if (BloodParticle != null)
                    {
                        GpuAiCompute.SetInt("HasBlood", 1);
                    }
                    else
                    {
                        GpuAiCompute.SetInt("HasBlood", 0);
                    }
                    // Attacks faster than 0.4 deal damage at time 0 instead of at
                    // DamageTimeNormalize.
                    if (AttackSpeed < 0.4f)
                    {
                        GpuAiCompute.SetFloat("DamageTime", 0);
                    }
                    else
                    {
                        GpuAiCompute.SetFloat("DamageTime", DamageTimeNormalize);
                    }
                    if (HoldPosition)
                    {
                        GpuAiCompute.SetInt("holdposition", 1);
                    }
                    else
                    {
                        GpuAiCompute.SetInt("holdposition", 0);
                    }
                    if (Projectile != null)
                    {
                        GpuAiCompute.SetInt("ranged", 2);
                    }
                    else
                    {
                        GpuAiCompute.SetInt("ranged", 0);
                    }
                    GpuAiCompute.SetVector("Identity", new Vector4(Quaternion.identity.x, Quaternion.identity.y, Quaternion.identity.z, Quaternion.identity.w));
                    Vector3 camf = Camera.main.transform.forward;
                    // The camera forward is tilted up by 0.3 before normalising and is sent as
                    // CamDir.
                    camf.y += 0.3f;
                    GpuAiCompute.SetVector("CamPos", Camera.main.transform.position);
                    GpuAiCompute.SetVector("CamDir", camf.normalized);

                    GpuAiCompute.SetVector("locallooktest", LocalHeadLook);
                    GpuAiCompute.SetBool("HasSplash", false);
                    if (Projectile == null)
                    {
                        if (SplashDamage > 0)
                        {
                            GpuAiCompute.SetBool("HasSplash", true);
                        }
                    }


                    GpuAiCompute.SetTexture(0, "RenderState", CharacterMesh.MeshData.Lods[muzzleFlashIndexLod].RenderStates);
                    GpuAiCompute.SetFloat("ProjectileSpawnHeight", ProjectileSpawnHeight);
                    GpuAiCompute.SetFloat("accuracy", (100-Accuracy)*0.01f);
                    GpuAiCompute.SetFloat("RangedVelocity", ProjectileVelocity);
                    // Kernel 8 runs as a single group before kernel 0 on each pass.
                    GpuAiCompute.Dispatch(8, 1, 1, 1);
                    // Only kernel 0 sees killall = 1, since it is set back to 0 right after that
                    // dispatch.
                    if (KillAtStart)
                    {
                        kstrt++;
                        if (kstrt > FramesToKill)
                        {
                            GpuAiCompute.SetFloat("killall", 1);
                            KillAtStart = false;
                        }
                    }

                    if (!ThreadManager.freezeAll)
                    {
                        // Eight units per group here: 1000 units give 125 groups.
                        GpuAiCompute.Dispatch(0, Mathf.CeilToInt(SpawnedAi.Count / 8f), 1, 1);
                    }
                    GpuAiCompute.SetFloat("killall", 0);
                    // Reads one unit synchronously at global index DudeDebug and logs when its
                    // SendState is positive.
                    if (DebugRangeFiring)
                    {
                        GPUAi[] AiReadState = new GPUAi[1];
                        AllAi.GetData(AiReadState, 0, DudeDebug, 1);
                        if (AiReadState[0].SendState > 0)
                        {
                            Debug.Log("dude firing. Frame " + curframe);
                        }
                    }
                    if (Projectile != null)
                    {
                        GpuAiCompute.SetInt("TotalAddId", Projectile.CounterSlot);
                        GpuAiCompute.SetBuffer(1, "ProjectileAdd", Projectile.ProjectilesAdd);
                        GpuAiCompute.SetInt("BurstAmount", BurstCount);

                    }
                    else
                    {
                        GpuAiCompute.SetInt("TotalAddId", 0);
                        GpuAiCompute.SetBuffer(1, "ProjectileAdd", ProjectilesAdd);
                        GpuAiCompute.SetInt("BurstAmount", 0);
                    }

                    GpuAiCompute.SetBool("SpawnAtRotation", SpawnAtRotation);

                    // When both particles are set, the BloodParticle bindings are written last and
                    // are the ones kernel 1 gets.
                    if (SpawnParticleOnDeath != null|| BloodParticle!=null)
                    {

                        if (SpawnParticleOnDeath != null)
                        {
                            GpuAiCompute.SetInt("TotalPAddId", SpawnParticleOnDeath.CounterSlot);
                            GpuAiCompute.SetBuffer(1, "ParticleAdd", SpawnParticleOnDeath.ProjectilesAdd);

                        }
                        if (BloodParticle != null)
                        {

                            GpuAiCompute.SetInt("TotalPAddId", BloodParticle.CounterSlot);
                            GpuAiCompute.SetBuffer(1, "ParticleAdd", BloodParticle.ProjectilesAdd);
                        }

                    }
                    else
                    {
                        GpuAiCompute.SetBuffer(1, "TotalPAdd", CountAdd);
                        GpuAiCompute.SetBuffer(1, "ParticleAdd", ProjectilesAdd);
                    }
                    GpuAiCompute.SetInt("ParticleAmount", ParticleAmount);
                    GpuAiCompute.SetBuffer(1, "ai", AllAi);
                    GpuAiCompute.SetBuffer(1, "mats", CharacterMesh.MatrixBuffer);
                    GpuAiCompute.SetBuffer(1, "army", AllArmies);
                    GpuAiCompute.SetBuffer(1, "aigroup", MyAi);
                    GpuAiCompute.SetBuffer(1, "RandomValues", ThreadManager.RandomValBuffer);
                    if (!ThreadManager.freezeAll)
                    {
                        // Kernels 1, 6 and 7 use 32 units per group: 1000 units give 32.
                        GpuAiCompute.Dispatch(1, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);
                    }
                   

                    if (NavGrid.aiLiquidInteract)
                    {
                        GpuAiCompute.SetBuffer(6, "aigroup", MyAi);
                        GpuAiCompute.SetBuffer(6, "ai", AllAi);
                        GpuAiCompute.SetTexture(6, "VolumeInt", NavGrid.LiquidVolumeTex);
                        GpuAiCompute.Dispatch(6, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);
                    }
                  
                    if (!ThreadManager.DisableVision)
                    {
                        GpuAiCompute.SetBuffer(7, "army", AllArmies);
                        GpuAiCompute.SetBuffer(7, "aigroup", MyAi);
                        GpuAiCompute.SetBuffer(7, "ai", AllAi);
                        GpuAiCompute.Dispatch(7, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);
                    }
                }

                // Sits outside the !ReInit block, so the melee splash kernel also runs on rebuild
                // calls.
                if (Projectile == null)
                {
                    if (SplashDamage > 0)
                    {
                        GpuAiCompute.SetBuffer(12, "army", AllArmies);
                        GpuAiCompute.SetBuffer(12, "aigroup", MyAi);
                        GpuAiCompute.SetBuffer(12, "ai", AllAi);
                        GpuAiCompute.SetInt("SplashWidth", SplashDamageArea);
                        GpuAiCompute.SetFloat("SplashId", SplashId);

                        GpuAiCompute.SetTexture(12, "Ground", NavGrid.GroundDepthTex);
                       
                        GpuAiCompute.SetBuffer(12, "AnimPlayInfo", CharacterMesh.AnimPlayInfo);
                        if (PlayerSplash)
                        {
                            PlayerSplash = false;
                            GpuAiCompute.SetBuffer(13, "ai", AllAi);
                            GpuAiCompute.Dispatch(13, 1, 1, 1);
                        }
                        GpuAiCompute.Dispatch(12, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);
                    }
                }

                // Adds this army's unit count to the ThreadManager total on every call, including
                // rebuild calls.
                ThreadManager.CountedAi += SpawnedAi.Count;
                // Tells the next Update to restart MyDelta from zero.
                ResetDelta = true;
            }
        }
    }
    #endregion


    #region onUpdate
    /// <summary>
    /// Order matters each frame: the optional alive count, the one-time spawn on the second Update,
    /// the delta bookkeeping, enemy linking on the first Update, the farthest-distance pass on the
    /// second, and the K key that marks this army's GPU state.
    /// </summary>
    void Update()
    {
        if (CheckForAliveAi)
        {
            CheckForAliveAi = false;
            // Reads every unit back synchronously; only the ones on team TeamCheck with Health
            // above 0 are counted.
            GPUAi[] armdm = new GPUAi[AllGpuAi.Count];
           
            AllAi.GetData(armdm);
            AliveAi = 0;
            if (DebugAliveAis)
            {
                DebugAis = new List<GPUAi>();
            }
            for (int i = 0; i < armdm.Length; i++)
            {
                if (armdm[i].Health > 0)
                {
                    // A unit's Army field is its army's index in GpuArmies.
                    if (GpuArmies[armdm[i].Army].Team == TeamCheck)
                    {
                        AliveAi++;
                        if (DebugAliveAis)
                        {

                            DebugAis.Add(armdm[i]);
                        }
                    }
                }
            }
        }
        #region SpawnSetup

        // Example: spcount 0 becomes 1 on the first Update and 2 on the second, which queues the
        // spawn and sets it to -10 for good.
        if (spcount >= 0)
        {
            spcount++;
        }
        if (spcount > 1)
        {
            SpawnArmyNow = true;
            spcount = -10;
        }
        #endregion
        if (SpawnArmyNow)
        {
            SpawnArmyNow = false;
            SpawnArmy();
        }
        curframe++;
        if (ResetDelta)
        {
            MyDelta = 0;
            ResetDelta = false;
        }
        MyDelta += Time.deltaTime;
        AlreadyDone = false;
        if (SetAnims)
        {
            SetAnims = false;

            // Adds itself to the shared list and becomes enemies with every listed army of another
            // team, both in AddArmy and in ThreadManager.AllArmies.
            ThreadManager.AddArmy.Add(this);
            for (int i = 0; i < ThreadManager.AddArmy.Count; i++)
            {
                if (ThreadManager.AddArmy[i].Team != Team)
                {
                    AddEnemy(ThreadManager.AddArmy[i]);
                }
            }

            for (int i = 0; i < ThreadManager.AllArmies.Count; i++)
            {
                if (ThreadManager.AllArmies[i].Team != Team)
                {

                    AddEnemy(ThreadManager.AllArmies[i]);
                }
            }

            NewArmy = true;
        }
        else if (getfarthest)
        {
            // Because of the else, this runs on the second Update, after SetAnims was consumed on
            // the first.
            getfarthest = false;
            float pairdist = 0;
            // Half the formation side, widened by RankShape: 1000 units at Spacing 1 and RankShape
            // 1 give 31.62 * 0.5 * 0.8 = 12.65. Each enemy pair adds both spans to the distance
            // between the two armies.
            float mdist = (Mathf.Sqrt(ArmyCount) * 0.5f * Spacing) * (Mathf.Max(RankShape, 1 / RankShape) * 0.8f);
            for (int i = 0; i < ThreadManager.AllArmies.Count; i++)
            {
                if (ThreadManager.AllArmies[i].Team != Team)
                {
                    pairdist = (Mathf.Sqrt(ThreadManager.AllArmies[i].ArmyCount) * 0.5f * ThreadManager.AllArmies[i].Spacing) * (Mathf.Max(ThreadManager.AllArmies[i].RankShape, 1 / ThreadManager.AllArmies[i].RankShape) * 0.8f);
                    Debug.Log("Rank distance add " + pairdist);
                    pairdist += Vector3.Distance(ThreadManager.AllArmies[i].transform.position, transform.position);
                    pairdist += mdist;
                    // FarthestArmies is static: it takes the largest span over all enemy pairs of
                    // this battle, and ThreadManager.OnDestroy resets it for the next one.
                    FarthestArmies = Mathf.Max(FarthestArmies, pairdist);
                }
            }
            Debug.Log("Farthest army distance " + FarthestArmies);

        }


        // Sets MyState to 1 for this army only, uploads the army list and flags the battle as
        // started.
        if (Input.GetKeyUp(KeyCode.K))
        {
            ga = GpuArmies[MyArmyIndex];
            ga.MyState = 1;
            GpuArmies[MyArmyIndex] = ga;
            AllArmies.SetData(GpuArmies);
            ThreadManager.StartBattle = true;
        }

    }
    #endregion
    #region SpawnCode
    /// <summary>
    /// Lays ArmyCount units in rows across the army's transform, starting half a row to the right
    /// and stepping left by Spacing. When a row fills, it starts again one Spacing further back.
    /// Each unit gets a small random offset.
    /// </summary>
    public void SpawnArmy()
    {
        // 1000 units with RankShape 1: the square root 31.62 rounds to 32, so Lvl is 32; RankShape
        // 2 gives 64. Any count below 2 still gives at least 1 before scaling.
        int Lvl = (int)(Mathf.Max(1f, Mathf.Round((Mathf.Sqrt(ArmyCount)))) * RankShape);
        Vector3 oldp = transform.position + transform.right * Spacing * Lvl * 0.5f;
        Vector3 p = oldp;

        Vector3 dir = transform.forward;
        Vector3 rig = -transform.right;

        Quaternion CurrentRot = transform.rotation;
        int spwn = 0;
        Vector3 ToAdd = new Vector3();
        // Offsets fall in [-Spacing/4, Spacing/4) on x and z: ±0.25 for Spacing 1.
        float soff = (Spacing * 0.5f);
        float soffa = soff * 0.5f;
        bool HasMount = false;
        if (Mount != null)
        {
            HasMount = true;
        }
        for (int i = 0; i < ArmyCount; i++)
        {
            ToAdd.x = UnityEngine.Random.value * soff - soffa;
            ToAdd.z = UnityEngine.Random.value * soff - soffa;

            SpawnAi(p + ToAdd, CurrentRot, HasMount, -1);


            p += rig * Spacing;

            spwn++;
            // The reset happens when spwn passes Lvl, so a row holds Lvl + 1 units: with Lvl 32,
            // 1000 units fill 30 rows of 33 plus 10.
            if (spwn > Lvl)
            {

                oldp -= dir * Spacing;
                p = oldp;
                spwn = 0;
            }
        }
    }


    #endregion
    #region onDestroy
    /// <summary>
    /// Any army's destruction disposes and clears every shared static buffer, list, cache and slot
    /// counter. The whole battle is torn down, not just this army.
    /// </summary>
    void OnDestroy()
    {
        if (AiDamage != null)
        {
            AiDamage.Dispose();
            AiDamage = new ComputeBuffer(1, 4);
            int[] Emptydamage = new int[1];
            AiDamage.SetData(Emptydamage);
        }

        // Replaced with a default NativeArray, so the copy of the last readback is dropped.
        data = new Unity.Collections.NativeArray<int>();
        GameClosed = true;

        LoadedCharacters = null;
        selectid = 0;
        if (AllAi != null)
        {
            AllAi.Dispose();
        }
        AllAi = NewArmyBuffer(1);
        GPUAi[] em = new GPUAi[1];
        AllAi.SetData(em);
        lastarmycount = 0;
        
        if (ProjectilesAdd != null)
        {
            ProjectilesAdd.Dispose();
        }
       
        if (AiDamage != null)
        {
            AiDamage.Dispose();
        }
       
        if (AllAi != null)
        {
            AllAi.Dispose();

        }

        if (AllArmies != null)
        {
            AllArmies.Dispose();
        }

       
        if (MyAi != null)
        {
            MyAi.Dispose();
        }
        
       
        if (Reel != null)
        {
            Reel.Dispose();
        }
       
        if (cols1 != null)
        {
            cols1.Dispose();
        }
        // The old buffer is disposed, and a fresh one is made and then disposed and nulled right
        // after; the effect is that KillCounts is left null.
        if (KillCounts != null)
        {
            KillCounts.Dispose();
        }
        KillCounts = new ComputeBuffer(1 , 4);
        int[] Emptynow = new int[1];
        KillCounts.SetData(Emptynow);

        if (KillCounts != null)
        {
            KillCounts.Dispose();
            KillCounts = null;
        }
        if (CountAdd != null)
        {
            CountAdd.Dispose();
            CountAdd = null;
        }
       
        if (cols2 != null)
        {
            cols2.Dispose();
        }

        if (AllAi != null)
        {
            AllAi.Dispose();
        }
        if (AllArmies != null)
        {
            AllArmies.Dispose();
        }



       
        KillCounts = null;
        AllGpuAi = null;

        GpuArmies = null;

        GpuArmies = null;
        SpawnedAi = null;

        SpawnCheckWorld = 0;
        NewArmy = false;

        ProjectilesAdd = null;

        AiDamage = null;

        AllAi = null;
        AllArmies = null;
        MyAi = null;
        Reel = null;
        cols1 = null;
        cols2 = null;
        renderstateres = 0;
        // Render textures are released here, not disposed; both the shared AiHalfProps and this
        // army's reference to it are released and nulled.
        if (AiHalfProps != null)
        {
            AiHalfProps.Release();
        }
        AiHalfProps = null;

        if (aiHalfProps != null)

        {
            aiHalfProps.Release();
        }

        aiHalfProps = null;
        rem = null;


        GenerateColors = false;

        scounter = 0;
        GlobalTotalAi = 0;

      
        kls = null;
        rem = null;
        // Slot counting starts from 0 again, so the next battle's ThreadManager can set its own
        // start.
        KillCountSlot = 0;
        GenerateColors = false;
        SpawnCheckWorld = 0;
        NewArmy = false;
        scounter = 0;
        GlobalTotalAi = 0;
        SelectionState = 0;
        SelectionHp = 0;
        AttackState = 0;
        AttackStateIndex = 0;
        selectid = 0;
        NoFall = false;

        AvHpIndex = 0;
        lastarmycount = 0;
       

        LoadedCharacters = null;
        LoadedProjectiles = null;
    }
    #endregion
    #region gizmos
    /// <summary>
    /// Draws the footprint SpawnArmy will fill as a flat wire box behind the army's position. The
    /// row count here ignores RankShape, so the box can differ slightly from the spawned layout.
    /// </summary>
    private void OnDrawGizmos()
    {
        int Lvl = (int)Mathf.Max(1f, Mathf.Round((Mathf.Sqrt(ArmyCount))));
        // Centre is moved back by half the depth, since rows are spawned toward -forward.
        Vector3 p = transform.position - transform.forward * ((Lvl * Spacing) / RankShape) * 0.5f;

        // The primitive only lends its shared cube mesh and is destroyed at once.
        if (CubeWire == null)
        {
            GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
            CubeWire = g.GetComponent<MeshFilter>().sharedMesh;
            DestroyImmediate(g);
        }

        // Width is Spacing * Lvl * RankShape and depth is Spacing * Lvl / RankShape, with a
        // near-zero height.
        Gizmos.DrawWireMesh(CubeWire, 0, p, transform.rotation, new Vector3(Spacing * Lvl * RankShape, 0.001f, (Spacing/RankShape) * Lvl));
    }


    #endregion
    #region HpCounting

    public void OnGUI()
    {
    }

    private void LateUpdate()
    {
    }

    /// <summary>
    /// Requests an asynchronous GPU readback of KillCounts.
    /// </summary>
    public static void RequestKillCounts()
    {
        if (KillCounts!=null)
        {
            if (request.done)
            {

                // 2000 bytes is the full 500-int KillCounts buffer.
                request = AsyncGPUReadback.Request(KillCounts, 2000, 0, OnCompleteReadback);
            }
        }
    }

    private static void OnCompleteReadback(AsyncGPUReadbackRequest request)

    {

        // Data is ignored until ThreadManager.cnter passes 12, or when the readback failed, or
        // after OnDestroy has set GameClosed.
        if (ThreadManager.cnter > 12 && !request.hasError && !GameClosed)
        {
            if (request.done)
            {

                data = request.GetData<int>();

                // ToArray hands ThreadManager a managed copy of the readback.
                ThreadManager.armydata = data.ToArray();


                // The slots here are the ones the first Start reserved through GetCountSlot.
                SelectionState = data[selectid];
                SelectionHp = data[AvHpIndex];
                AttackState = data[AttackStateIndex];
                if (data.Length > 0)
                {
                    if (ThreadManager.AllArmies != null)
                    {
                        for (int i = 0; i < ThreadManager.AllArmies.Count; i++)
                        {
                            // With 3 armies, army 1 reads its kills from slot 1 and its deaths
                            // from slot 4.
                            ThreadManager.AllArmies[i].TotalKills = data[ThreadManager.AllArmies[i].MyArmyIndex];
                            ThreadManager.AllArmies[i].Dead = data[ThreadManager.AllArmies[i].MyArmyIndex + GpuArmies.Count];

                        }

                    }
                }
            }
        }
    }
    #endregion
    #region struct
    /// <summary>
    /// Memory layout must match the compute shader's unit struct: 96 bytes, the stride of AllAi.
    /// Reordering or adding fields changes what the kernels read.
    /// </summary>
    [System.Serializable]
    public struct GPUAi
    {
        public int Health;
        public int Army;
        public int CurrentEnemy;
        public int EnemyVisible;
        public int VisionCount;
        public int HasDamaged;

        public float EnemyDistance;
        public float AttackTimer;
        public Vector2 CurrentMove;
        public Vector2 Position;
        public float Height;
        public int State;

        public int SendState;
        public Vector2 CurrentGrid;
        public int RandomValue;
        public int LastAiAndSettle;
        public Vector2 CurrentSound;
        public Vector3 PhysicsForce;

    }
    /// <summary>
    /// Memory layout must match the shader's army struct: 192 bytes, the stride of AllArmies, so
    /// fields here stay in this order.
    /// </summary>
    public struct GPUArmy
    {
        public int MaxHealth;
        public int Team;
        public int MyState;
        public int Damage;

        public float AttackRange;
        public float ChargeAttackRange;
        public float AttackSpeed;
        public float AttackRunSpeed;
        public float AttackRunAnimSpeed;
        public float AttackRunTimeSpeed;
        public float AnimAttackSpeed;
        public float AttackBreakTime;
        public float MoveAcceleration;
        public float WalkSpeed;
        public float JogSpeed;
        public float RunSpeed;
        public float BlockChance;
        public float BlockSpeed;
        public float BlockTime;
        public float BlockProjectileChance;
        public float BlockProjectileForce;
        public float WalkSpeedMult, JogSpeedMult, RunSpeedMult, IdleSpeedMult;



        /// <summary>
        /// (first reel entry, entry count) ranges into Reel, copied from the AnimationList ...V
        /// fields.
        /// </summary>
        public Vector2 Idle;
        public Vector2 IdleCombat;
        public Vector2 Walk;
        public Vector2 Jog;
        public Vector2 Run;
        public Vector2 Attack;
        public Vector2 ChargeAttack;
        public Vector2 Block;
        public Vector2 Death;


        public int RandomVictim;
        /// <summary>
        /// ProjIndex is a float that carries the splash registration id, or 0.
        /// </summary>
        public float CollisionSize, WeightFactor, Width, ProjIndex;

    }

    #endregion


    int curframe = 0;


    /// <summary>
    /// Uploaded once in Awake to cols1 and cols2; their lengths are sent as colcount1 and
    /// colcount2.
    /// </summary>
    public Color[] ColorChannel1;
    public Color[] ColorChannel2;


    ComputeBuffer cols1;
    ComputeBuffer cols2;
    ComputeBuffer ProjectilesAdd;
    ComputeBuffer CountAdd;


    /// <summary>
    /// Identity matrix set in Awake and sent as "newmat" on every pass.
    /// </summary>
    Matrix4x4 newmat;


    /// <summary>
    /// A rider's Awake sets it to 1 on itself and 2 on its Mount; any other army keeps 0. It is
    /// sent to the shader as MountState.
    /// </summary>
    int MountState = 0;

    /// <summary>
    /// Set by Start so the next Update registers the army with ThreadManager.AddArmy and links
    /// enemies.
    /// </summary>
    bool SetAnims = false;
}
