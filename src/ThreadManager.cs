/*
 * Runs a battle scene frame by frame and holds the static state that Army, the compute shaders and
 * other scripts share. Awake builds the army lists, a pool of 300 AudioSources and a random-number
 * buffer. Start allocates GPU buffers and reserves count slots through Army.GetCountSlot. Each
 * Update spreads Army.RunGpuAi calls across frames, crossfades music and mixes ambient loops from
 * per-slot counts in armydata. It also places positional one-shot sounds from asynchronously
 * read-back local AI data. OnGUI draws stats, the score and the victory label, and sets the
 * BattleOver flag that the music uses. OnDestroy disposes the buffers and resets the statics,
 * because static fields outlive the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.Rendering;
using Unity.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using System.Runtime.CompilerServices;



public class ThreadManager : MonoBehaviour
{

    /// <summary>
    /// When set, Awake copies from this instance the sound libraries, hit clips, music playlist,
    /// river and lake clips and unlocked powers, so several scenes can share one configured library
    /// object.
    /// </summary>
    public ThreadManager SoundLibraryRef;

    /// <summary>
    /// Static copy of LodQuality, refreshed every Update. Awake sets LodQuality from the saved
    /// graphics setting.
    /// </summary>
    public static float lodQuality = 1;
    public static int cnter = 0;
    public float LodQuality = 1;
    public int CharacterMipBias =1;
    public bool ShowStats =true;
    public bool ShowScore = true;
    public bool EnableSound =true;
    /// <summary>
    /// Size of the short-clip ring in Sources. Swing, hit and block sounds cycle through indices 0
    /// to ShortClipSoundReserve-2. Voice sounds (idle, death) start at index 50 and, after the last
    /// pool entry, wrap back to ShortClipSoundReserve.
    /// </summary>
    public int ShortClipSoundReserve =60;
    /// <summary>
    /// Length of LocalAis and of LocalAiBuffer, which Start also passes to the shader as MaxSounds.
    /// </summary>
    public int MaxLocalAi =500;
    public int DefaultCharacterLayer=10;
    public int ShadowCharacterLayer = 11;
    /// <summary>
    /// Number of frames over which the armies' AI dispatches are spread. It divides GoalAiPerFrame,
    /// scales WorldDelta and sets the fight-count sampling interval (AiFrameSpread + 4 frames).
    /// </summary>
    public int AiFrameSpread = 4;
    /// <summary>
    /// Overwritten in Awake with AiFrameSpread + 1. It is the upper bound, in frames, of the random
    /// delay before a pooled sound starts.
    /// </summary>
    public int SoundSpread =5;
    public float FPSLimit =60;


    
    /// <summary>
    /// Inspector list of powers. Awake copies only the unlocked ones, taken from SoundLibraryRef,
    /// into ActivePowers.
    /// </summary>
    public GodPower[] Powers;
    /// <summary>
    /// Rebuilt in Awake whenever SoundLibraryRef is set. Each entry's projectile is a fresh scene
    /// instance rather than the referenced object.
    /// </summary>
    public static List<GodPower> ActivePowers;
    [System.Serializable]
    public class GodPower
    {
        public bool Unlocked;
        public string GodPowerName;
        public ProjectileSettings Projectile;
    }
    
    /// <summary>
    /// Set to -1 in Awake when the reference object has any powers.
    /// </summary>
    public static int CurrentActivePower;

    public static int characterMipBias;

    /// <summary>
    /// Copied into the static DisableVision every Update.
    /// </summary>
    public bool disableVision;
    public static bool DisableVision;

    public bool ShowBigFps;

    public float CrowdSoundVolume = 0.5f;
    public float GunFightVolume = 0.7f;
    public float SwordFightVolume = 0.6f;
    public float MusicVolume=1;
   

    public int AiSoundsPerFrame;

    public int SoundStart;

    public int SoundsPlaying;

    public float VolumeBoost = 0;

    /// <summary>
    /// Mixer groups picked per playing pool source by camera distance: up to 12 units uses Default,
    /// 12 to 22 uses SEMIdistantsound, beyond 22 uses distantsound.
    /// </summary>
    public AudioMixerGroup Default;
    public AudioMixerGroup SEMIdistantsound;
    public AudioMixerGroup distantsound;

    /// <summary>
    /// LateUpdate copies the static renderCalls into this field and then zeroes the static, so this
    /// shows the count gathered during one frame.
    /// </summary>
    public int RenderCalls;
    public static int renderCalls;
    /// <summary>
    /// Incremented each time a local AI readback is requested and sent to the shaders as
    /// GlobalSoundPlayId. An entry's sound counts as new when its CurrentSound.y equals
    /// CurrentSoundId - 1.
    /// </summary>
    public static int CurrentSoundId;

    /// <summary>
    /// Inspector flags in this group are mirrored into their lowercase statics at the end of every
    /// Update, so other scripts see the change one frame later at most.
    /// </summary>
    public bool FreezeAll;
    public static bool freezeAll;

    /// <summary>
    /// Together with TestFreezeBug, blocks the second AI pass and the per-frame reset of CountedAi,
    /// WorldDelta and Lerp.
    /// </summary>
    public bool FreezeAi;

    /// <summary>
    /// Cleared automatically once aidelay exceeds 300 Update calls.
    /// </summary>
    public bool TestFreezeBug;
    int aidelay;

    public bool FreezeRendering;
    public static bool freezeRendering;

    public bool FreezeAnim;
    public static bool freezeAnim;

    public bool FreezeLod;
    public static bool freezeLod;

    public Matrix4x4 mat;

    /// <summary>
    /// Recomputed every Update as the total TotalAi of all armies divided by min(army count,
    /// AiFrameSpread).
    /// </summary>
    public int GoalAiPerFrame;


    public static int defaultCharacterLayer;
    public static int shadowCharacterLayer;

    /// <summary>
    /// Set true in Awake and false in OnDestroy.
    /// </summary>
    public static bool gpuai = false;

    int cnt;

    public int ArmyCount;
    float fpcount = 0;
    /// <summary>
    /// Created in Awake and set to null in OnDestroy, so it is null outside a live scene.
    /// </summary>
    public static List<CharacterRenderer3> AllCharacters;

    /// <summary>
    /// Staging list: armies added here join AllArmies at the next Update, appended in order.
    /// </summary>
    public static List<Army> AddArmy;

    public bool NoThreading;

    /// <summary>
    /// Order matters: a non-negative Army field in LocalAis is used as an index into this list to
    /// find the sound library.
    /// </summary>
    public static List<Army> AllArmies;

    float TrnsDeltCount1 = 0;

    float AiDeltCount1 = 0;
    float AiDeltCount2 = 0;
    float AiDeltCount3 = 0;

    float waterdamage = 0;
    bool dowatdam;
    float TransFPS;

    float AiBehaveFPS;

    float AiBrainFPS;

    float AiMoveFPS;
    bool Looping;

    /// <summary>
    /// Real-time bookkeeping for truefps: the frames counted in `counter` are divided by the
    /// unscaled seconds accumulated in adddelta.
    /// </summary>
    float truetime = 0;
    float adddelta;
    float truefps;
    float counter;
 
    public static List<Team> Teams;


    /// <summary>
    /// Teams are grouped by TeamNumber through AddTeam. When ShowScore is on, OnGUI recalculates
    /// TotalKills and Remaining on every GUI pass.
    /// </summary>
    public class Team
    {
        public int TeamNumber;

        public List<Army> Armies;

        public int TotalKills;

        public int Remaining;
    }

    bool RestartTransform;

    bool ExitToMenu;
    /// <summary>
    /// 10000 values in [0,1], regenerated and uploaded to RandomValBuffer in Awake and again on
    /// every Update.
    /// </summary>
    public static float[] RandomValues;
    public static ComputeBuffer RandomValBuffer;
    public static int rndtrack;



    int GpuStart;
   
 
    public bool disableGetData;
    public static bool DisableGetData;

    /// <summary>
    /// Timestep handed to the AI: min(0.15, deltaTime × min(army count, AiFrameSpread)), because
    /// each army is only stepped about once per spread cycle.
    /// </summary>
    public static float WorldDelta;
    /// <summary>
    /// Index of the next army in the round-robin AI pass. It resets to 0 after the last army runs.
    /// </summary>
    int lastend;
  
    int i;
    /// <summary>
    /// Set to 0.8 / Divider at the end of Update, so with a divider of 4 it is 0.2.
    /// </summary>
    public static float Lerp;
    /// <summary>
    /// Compared with GoalAiPerFrame before every RunGpuAi call in Update, and reset to zero at the
    /// end of Update unless AI is frozen.
    /// </summary>
    public static int CountedAi;


    /// <summary>
    /// CPU copy of the local AI buffer. Start fills it with MaxLocalAi default entries, and each
    /// completed readback replaces the whole array.
    /// </summary>
    public static Army.GPUAi[] LocalAis;
    public Army.GPUAi[] Localais;
    /// <summary>
    /// Bound to kernel 1 as "LocalAi" in Start, LateUpdate and Update.
    /// </summary>
    public static ComputeBuffer LocalAiBuffer;
    /// <summary>
    /// Single int buffer, seeded with 4 in Start and bound to kernel 1 as "LocalCount".
    /// </summary>
    public static ComputeBuffer LocalCounter;

    AsyncGPUReadbackRequest request;
    static NativeArray<Army.GPUAi> data;
    /// <summary>
    /// Allows only one outstanding readback. Update sets it when requesting, and OnCompleteReadback
    /// clears it after copying non-empty data.
    /// </summary>
    static bool HasRequested;



    public AudioSource srcetest;
    public AudioSource CrowdSource;
    public AudioSource CrowdSmallSource;

    /// <summary>
    /// Next voice-ring index. Awake starts it at 50; after reaching Sources.Count-1 it wraps to
    /// ShortClipSoundReserve.
    /// </summary>
    public int CurrentSource;
    public int CurrentSourceShort = 0;
    /// <summary>
    /// The pool plus two parallel lists of equal length (300 each from Awake): SourceIds and
    /// SourcePlayFrame share its indices.
    /// </summary>
    public List<AudioSource> Sources;
    /// <summary>
    /// For each pool source, the LocalAis index that started it. Playing sources follow that
    /// entry's movement.
    /// </summary>
    private List<int> SourceIds;

    /// <summary>
    /// Per pool source, the frames left before Play is called. A value above zero means a sound is
    /// waiting to start.
    /// </summary>
    private List<float> SourcePlayFrame;



    public AudioClip[] ArrowHit;
    public AudioClip[] BulletHit;
    public AudioClip[] HitBlockSounds;

    /// <summary>
    /// One voice and combat clip set, chosen either by Army.SoundLibrary or by the absolute value
    /// of a negative Army field in a local AI entry.
    /// </summary>
    [System.Serializable]
    public class SoundSection
    {
        public string LibraryName;

        public AudioClip[] IdleDialog;
        public AudioClip[] AttackDialog;
        public AudioClip[] SwingFire;
        public AudioClip[] HitMelee;
        public AudioClip[] DeathSounds;

        public float VoiceVolumeMult =1;
        public float PitchAdd = 0;
        public float RangeAdd = 0;
        public float FirePitchVar = 0.25f;
    }

    /// <summary>
    /// Indexed by library id. The id must be within range for every army and every negative Army
    /// value that reaches the sound loop.
    /// </summary>
    public SoundSection[] AllSoundLibraries;


    /// <summary>
    /// Seconds between the two most recent completed readbacks. It is taken from
    /// LocalAiUpdateTimer, which Update advances.
    /// </summary>
    public static float LocalAiUpdateDelta;
    static float LocalAiUpdateTimer;




    /// <summary>
    /// Gates the music playlist and the victory check in OnGUI. Awake and OnDestroy set it false;
    /// nothing in this file sets it true.
    /// </summary>
    public static bool StartBattle;
    /// <summary>
    /// Set by OnGUI when at most one team still has troops. Update then switches the music to
    /// AfterBattleSong.
    /// </summary>
    bool BattleOver;


    bool StartCrowdsound;
    public AudioSource GunfightSource;
    public AudioSource SwordfightSource;

    float crowdvol;
    float crowdsmallvol;
    float gunfightvol;
    float swordfightvol;


    /// <summary>
    /// Indices into armydata reserved in Start. Each one is also passed to the shader by name, so
    /// the GPU writes the matching counts to these slots.
    /// </summary>
    public static int NoFightId =0;
    public static int SwordFightId = 0;
    public static int GunFightId = 0;
    public static int CrowdSoundId = 0;
    public static int CrowdSmallId = 0;

    /// <summary>
    /// Counts sampled from armydata at most every 0.2 seconds. They drive the ambient fight, crowd,
    /// river and lake volumes.
    /// </summary>
    int SwordsFighting;
    int GunsFighting;
    int NoIdFighting;
    int PeopleTalking;
    int PeopleLocalTalking;

    public int Lakes;
    public static int LakeID =0;

    public int StreamsFlowing;
    public static int CurrentFlowingID =0;

    public AudioSource Lake;
    /// <summary>
    /// Index of the river loop that should be audible, or -1 for none.
    /// </summary>
    int riversoundcurrent;
    public AudioSource[] RiverSounds;

    int getfightcounter;
    float fighttimer;

    /// <summary>
    /// Per-slot counts read through the ids above. When non-null, it must be long enough for every
    /// reserved slot.
    /// </summary>
    public static int[] armydata;
    public int[] Armydata;

    public static ThreadManager me;

    /// <summary>
    /// Set when a full army cycle completes in Update and cleared in LateUpdate.
    /// </summary>
    bool damwait;

    bool damwait2;

    int clearcount;
    /// <summary>
    /// True until the first army pass, which calls Army.SetArmyData once before army 0 runs.
    /// </summary>
    bool setarmystart;

    /// <summary>
    /// Plane created in Start and made to follow the main camera through TestGridToCpu.
    /// </summary>
    public static Transform LocalPlayerCollision;

    public static bool NoGore;


    /// <summary>
    /// Rays gathered since the last completed AI cycle. They are uploaded in one batch when the
    /// cycle finishes, or dropped if RayRequest is false.
    /// </summary>
    public static List<GpuRay> RayQue;
    /// <summary>
    /// Nine 4-byte fields (3 + 3 + 1 + 1 + 1), matching the 36-byte stride used for GpuRays.
    /// </summary>
    public struct GpuRay
    {
        public Vector3 Start;
        public Vector3 Direction;
        public float Distance;
        public int Damage;
        public int Team;
    }

    /// <summary>
    /// Queues a ray for the GPU and flags an upload. RayQue must already exist: Start creates it
    /// and OnDestroy sets it to null.
    /// </summary>
    public static void GpuRayCastGlobal(Vector3 StartPos, Vector3 Direction,float Distance,int Damage, int Team)
    {
        GpuRay ray = new GpuRay();
        ray.Start = StartPos;
        ray.Direction = Direction;
        ray.Distance = Distance;
        ray.Damage = Damage;
        ray.Team = Team;
        // Setting the flag beside the Add ensures that, when the upload runs, the queue holds at
        // least one ray, so the new buffer has a non-zero count.
        RayRequest = true;
        RayQue.Add(ray);
    }

    /// <summary>
    /// Marks that RayQue has rays to upload at the next completed AI cycle.
    /// </summary>
    static bool RayRequest;
    public ComputeBuffer GpuRays;

    /// <summary>
    /// Block and arrow hit sounds started in the current 0.2-second window. More than 8 sets
    /// HitOverLoad in the shader.
    /// </summary>
    int RangeHitCount;

    float httime = 0;

    /// <summary>
    /// Read from the player damage and kill slots of armydata each Update, once the array is long
    /// enough.
    /// </summary>
    public static int PlayerDamageTotal;
    public static int PlayerKillsTotal;
    public int playerDamageTotal;
    public int playerKillsTotal;
    /// <summary>
    /// Count slot reserved in Start for player damage. The kill slot follows it, because it is
    /// reserved right after.
    /// </summary>
    public int playerDslot = 0;
    [HideInInspector] public int playerKslot = 0;

    /// <summary>
    /// Statics survive scene loads, so everything created for a battle is disposed or reset here.
    /// The next scene's Awake and Start then begin from empty lists, null buffers and zeroed
    /// counters. AllArmies.Clear needs the list to be non-null, and AiDebugging is dereferenced, so
    /// both must exist when the object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        PlayerDamageTotal = 0;
        PlayerKillsTotal = 0;  
        playerDamageTotal = 0;
        playerKillsTotal = 0;
        // GpuRays is created in Start and recreated on ray uploads, so it is expected to exist at
        // this point.
        GpuRays.Dispose();
        GpuRays = null;
        BattleMenu.ArmiesToSpawn = null;
        Army.KillCountSlot = 200;
        Army.FarthestArmies = 0;
        armydata = null;
        StartBattle = false;
        if (LocalAiBuffer!=null)
        {
            LocalAiBuffer.Dispose();
        }
        if (LocalCounter != null)
        {
            LocalCounter.Dispose();
        }
        cnter = 0;
        gpuai = false;
        LocalAiBuffer = null;
        LocalCounter = null;
        // Clears the shared list first so other holders of the same list see it empty, then drops
        // the reference.
        AllArmies.Clear();
        AllCharacters = null;
        AddArmy = null;
        AllArmies = null;
        Teams = null;
        RandomValues = null;
        if (RandomValBuffer!=null)
        {
            RandomValBuffer.Dispose();
        }
        rndtrack = 0;

        CountedAi = 0;
        me = null;
        AllCharacters = null;
        AllArmies = null;
        AddArmy = null;
        Teams = null;
        LocalAis = null;
        Localais = null;
        // The debug buffers are only created lazily when AI debugging was enabled, hence the null
        // checks.
        if (AiDebugging.DebugBuff!=null)
        {
            AiDebugging.DebugBuff.Dispose();
        }
        if (AiDebugging.RememberSelected!=null)
        {
            AiDebugging.RememberSelected.Dispose();
        }
        AiDebugging = null;
        if (SplashBuff!=null)
        {
            SplashBuff.Dispose();
        }
        SplashBuff = null;
        SplashDamages = null;
        renderCalls = 0;
        CurrentSoundId = 0;
        // Layer statics are restored from this instance's inspector values rather than cleared.
        defaultCharacterLayer = DefaultCharacterLayer;
        shadowCharacterLayer = ShadowCharacterLayer;
        AllCharacters = null;
        AddArmy = null;
        AllArmies = null;
        Teams = null;
        RandomValues = null;
        RandomValBuffer = null;
        rndtrack = 0;
        DisableGetData = false;
        WorldDelta = 0.01f;
        Lerp = 0;
        CountedAi = 0;
        LocalAis = null;
        HasRequested = false;
        LocalAiUpdateDelta = 0;
        LocalAiUpdateTimer = 0;
        StartBattle = false;
        ThreadManager.cnter = 0;
        NoFightId = 0;
        SwordFightId = 0;
        GunFightId = 0;
        CrowdSoundId = 0;
        LakeID = 0;
        CurrentFlowingID = 0;
        armydata = null;
        me = null;
        RayQue = null;
        RayRequest = false;
    }

    /// <summary>
    /// Instantiates every army queued in BattleMenu.ArmiesToSpawn at its world position, then
    /// applies the menu settings. Team is clamped to at least 0. Rotation is applied negated around
    /// Y. Spacing is multiplied. Custom units get their stats overridden. Orders 0 and 1 set
    /// HoldPosition; any other value keeps the prefab's setting. Nothing is done when the list is
    /// null or empty.
    /// </summary>
    public static void SpawnBattleMenuArmies()
    {
        Debug.Log("Checking for menu armies");
        if (BattleMenu.ArmiesToSpawn != null && BattleMenu.ArmiesToSpawn.Count > 0)
        {
            Debug.Log("menu Armies found..");
            for (int i = 0; i < BattleMenu.ArmiesToSpawn.Count; i++)
            {
                GameObject NewArmy = Instantiate(BattleMenu.ArmiesToSpawn[i].ArmyTospawn.gameObject, BattleMenu.ArmiesToSpawn[i].WorldPosition, Quaternion.identity);
                // The clamped team is written to the source object as well as to the new army.
                BattleMenu.ArmiesToSpawn[i].ArmyTospawn.Team = Mathf.Max(0, BattleMenu.ArmiesToSpawn[i].Team);
                NewArmy.transform.eulerAngles = new Vector3(0, -BattleMenu.ArmiesToSpawn[i].Rotation, 0);
                Army army = NewArmy.GetComponent<Army>();
                army.ArmyCount = BattleMenu.ArmiesToSpawn[i].Amount;
                army.Team = Mathf.Max(0, BattleMenu.ArmiesToSpawn[i].Team);
                // Multiplies rather than assigns, so a menu spacing of 1 keeps the prefab spacing
                // and 2 doubles it.
                army.Spacing *= BattleMenu.ArmiesToSpawn[i].Spacing;
                army.RankShape = BattleMenu.ArmiesToSpawn[i].RankShape;

                // For custom units, the multiplier divides AttackSpeed and AttackBreakTime: a
                // multiplier of 2 halves both.
                if (BattleMenu.ArmiesToSpawn[i].IsCustom)
                {
                    army.MaxHealth = BattleMenu.ArmiesToSpawn[i].CustomUnit.Health;
                    army.Damage = BattleMenu.ArmiesToSpawn[i].CustomUnit.Damage;
                    army.AttackSpeed /= BattleMenu.ArmiesToSpawn[i].CustomUnit.AttackSpeedMult;
                    army.AttackBreakTime /= BattleMenu.ArmiesToSpawn[i].CustomUnit.AttackSpeedMult;
                    army.HitForce = BattleMenu.ArmiesToSpawn[i].CustomUnit.ImpaceForce;
                    // Splash is applied only when both damage and radius are positive; otherwise
                    // both are zeroed so the prefab's splash does not carry over.
                    if (BattleMenu.ArmiesToSpawn[i].CustomUnit.SplashDamage >0 && BattleMenu.ArmiesToSpawn[i].CustomUnit.SplashRadius>0)
                    {
                        army.SplashDamage = BattleMenu.ArmiesToSpawn[i].CustomUnit.SplashDamage;
                        army.SplashDamageArea = BattleMenu.ArmiesToSpawn[i].CustomUnit.SplashRadius;
                    }
                    else
                    {
                        army.SplashDamage = 0;
                        army.SplashDamageArea = 0;
                    }
                   
                    // Checked before the projectile is assigned: the velocity is copied only when
                    // the prefab had no projectile and the custom unit has one.
                    if (BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile!=null && army.Projectile==null)
                    {
                        army.ProjectileVelocity = BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile.CamProjSpeed;
                    }
                    army.Accuracy = BattleMenu.ArmiesToSpawn[i].CustomUnit.Accuracy;
                    army.Projectile = BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile;
                    army.AttackRange = BattleMenu.ArmiesToSpawn[i].CustomUnit.AttackRange;

                    // Beam projectiles cannot reach past BeamDistance, so the attack range is
                    // clamped to it.
                    if (BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile != null && BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile.BeamProjectile && army.AttackRange>BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile.BeamDistance)
                    {
                        army.AttackRange = BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile.BeamDistance;
                    }

                    // With a multiplier above 2, a break time under 1 is removed entirely.
                    if (BattleMenu.ArmiesToSpawn[i].CustomUnit.AttackSpeedMult > 2 &&  army.AttackBreakTime<1)
                    {
                        army.AttackBreakTime = 0;
                    }
                    // AttackSpeed is floored at 0.1. For projectile units the lost rate becomes a
                    // burst. Example: AttackSpeed 0.05 gives Mult 2, BurstCount 3, BurstDelay 0.1,
                    // then AttackSpeed 0.1.
                    if (army.AttackSpeed < 0.1f)
                    {
                        if (army.Projectile != null)
                        {
                            float Mult = 0.1f / army.AttackSpeed;
                            army.BurstCount = 1 + (int)Mult;
                            army.BurstDelay = army.AttackSpeed * 2;
                        }
                        
                        army.AttackSpeed = 0.1f;                   
                    }

                }

                // Orders values other than 0 and 1 leave HoldPosition as the prefab set it.
                if (BattleMenu.ArmiesToSpawn[i].Orders == 0)
                {
                    army.HoldPosition = false;
                }
                if (BattleMenu.ArmiesToSpawn[i].Orders == 1)
                {
                    army.HoldPosition = true;
                }
            }
        }
    }

    /// <summary>
    /// Four 4-byte fields, matching the 16-byte stride that Update uses when rebuilding SplashBuff.
    /// </summary>
    public struct Splash
    {
        public int Damage;
        public int Team;
        public float ExplosionForce;
        public int SplashWidth;
    }

    /// <summary>
    /// Advances by 0.00390625 per registration. Awake resets it to 0.
    /// </summary>
    public static float SplashIdCounter;
    public static List<Splash> SplashDamages;

    public static ComputeBuffer SplashBuff;

    /// <summary>
    /// Set on every registration. Update then rebuilds SplashBuff once from the whole list.
    /// </summary>
    static bool splashChange;


    /// <summary>
    /// Appends a splash description, flags a GPU buffer rebuild for the next Update, and returns
    /// the counter after incrementing it. The first call after Awake returns 0.00390625, the second
    /// 0.0078125, and the nth n × 0.00390625. The list is created here if it is still null.
    /// </summary>
    public static float RegisterSplashId(int Damage, int Team, float ExplosionForce, int SplashWidth)
    {
        Splash NewSplash = new Splash();
        NewSplash.Damage = Damage;
        NewSplash.ExplosionForce = ExplosionForce;
        NewSplash.Team = Team;
        NewSplash.SplashWidth = SplashWidth;

        // 0.00390625 is a power of two, so repeated additions stay exact: after 4 registrations
        // the counter reads exactly 0.015625.
        SplashIdCounter +=  0.00390625f;
        splashChange = true;
        if (SplashDamages == null)
        {
            SplashDamages = new List<Splash>();
        }

        SplashDamages.Add(NewSplash);
        Debug.Log("SSSSSSSSSSSSSSSSSSSSSSSSSSSSSPlash damage buffer change.  count " + SplashDamages.Count);
        // The caller gets the value matching the entry just appended, so entry index k (from 0)
        // pairs with (k + 1) × 0.00390625.
        return SplashIdCounter;
    }

 

    /// <summary>
    /// Prepares per-scene state before any Start runs. It maps the saved graphics setting to
    /// LodQuality, copies the shared library, and creates the music sources, army lists, sound pool
    /// and random buffer. Start relies on srcetest, RiverSounds, Lake and MusicPlaylist being
    /// assigned.
    /// </summary>
    private void Awake()
    {

        // Settings 0 to 5 map to 0.4, 0.55, 0.68, 0.79, 0.9 and 1. A missing key reads as 4 (0.9),
        // and any other value keeps the inspector's LodQuality.
        int battleQual = PlayerPrefs.GetInt("charactergraphics", 4);
        if (battleQual == 0)
         { LodQuality = 0.4f; }
        if (battleQual == 1)
         { LodQuality = 0.55f; }
        if (battleQual == 2)
         { LodQuality = 0.68f; }
        if (battleQual == 3)
         { LodQuality = 0.79f; }
        if (battleQual == 4)
         { LodQuality = 0.9f; }
        if (battleQual == 5)
        { LodQuality = 1f; }

        // -1 matches no playlist index, so the first GetRandomSong call takes its first draw.
        lastsong = -1;

        WorldDelta = 0.01f;

        // Forces a garbage collection at scene start.
        GC.Collect();

        // SplashBuff starts as a one-element buffer. The first registration makes Update replace
        // it with one sized to the list at a 16-byte stride.
        SplashDamages = new List<Splash>();
        SplashBuff = new ComputeBuffer(1, 4 * 2);
        SplashIdCounter = 0;

        // The reference's RiverSounds array must be at least as long as this object's, because the
        // loop indexes it by this array's length.
        if (SoundLibraryRef!=null)
        {
            AllSoundLibraries = SoundLibraryRef.AllSoundLibraries;
            ArrowHit = SoundLibraryRef.ArrowHit;
            BulletHit = SoundLibraryRef.BulletHit;
            HitBlockSounds = SoundLibraryRef.HitBlockSounds;
            MusicPlaylist = SoundLibraryRef.MusicPlaylist;

            for (int i = 0; i < RiverSounds.Length; i++)
            {
                RiverSounds[i].clip = SoundLibraryRef.RiverSounds[i].clip;
            }
            Lake.clip = SoundLibraryRef.Lake.clip;

            // ActivePowers is rebuilt only when a reference object is set. Without one it keeps
            // whatever the static held before.
            ActivePowers = new List<GodPower>();
            if (SoundLibraryRef.Powers.Length != 0)
            {
                CurrentActivePower = -1;

                for (int i = 0; i < SoundLibraryRef.Powers.Length; i++)
                {
                    if (SoundLibraryRef.Powers[i].Unlocked)
                    {
                        GodPower NewPower = new GodPower();
                        NewPower.GodPowerName = SoundLibraryRef.Powers[i].GodPowerName;
                        NewPower.Projectile = SoundLibraryRef.Powers[i].Projectile;
                        ActivePowers.Add(NewPower);
                        if (ActivePowers[ActivePowers.Count - 1].Projectile != null)
                        {
                            // Each unlocked power gets its own instantiated projectile with
                            // CameraFireTest turned off, so changes to it do not touch the
                            // referenced object.
                            ActivePowers[ActivePowers.Count - 1].Projectile = Instantiate(SoundLibraryRef.Powers[i].Projectile.gameObject).GetComponent<ProjectileSettings>();
                            ActivePowers[ActivePowers.Count - 1].Projectile.CameraFireTest = false;
                        }
                    }
                }
            }
        }

        // Two sources are created so Update can fade one out while the other fades in. Without a
        // playlist they stay null, and Update skips music.
        if (MusicPlaylist.Length!=0)
        {
            musicSource1 = new GameObject("music player").AddComponent<AudioSource>();

            musicSource2 = new GameObject("music player").AddComponent<AudioSource>();


            MusicSource = musicSource1;
            MusicSource.loop = true;
            MusicSource.volume = MusicVolume;

            startpresong = 5;


        }

        setarmystart = true;
       
        Army.KillCountSlot = 200;
        
        AllCharacters = new List<CharacterRenderer3>();
        AllArmies = new List<Army>();

        AddArmy = new List<Army>();
        // Existing teams are kept, so armies registered through AddTeam before this Awake are not
        // lost.
        if (Teams == null)
        {
            Teams = new List<Team>();
        }
        if (LocalCounter != null)
        {
            LocalCounter.Dispose();
        }

        // The sound delay bound is kept one frame longer than the AI spread.
        SoundSpread = AiFrameSpread + 1;

        Army.SpawnCheckWorld = 0;
        cnter = 0;
        Army.GlobalTotalAi = 0;

        // The voice ring starts at 50, and the short-clip ring at 0.
        CurrentSource = 50;
        CurrentSourceShort = 0;
        StartBattle = false;

        Sources = new List<AudioSource>();

        SourceIds = new List<int>();

        SourcePlayFrame = new List<float>();



        StartCrowdsound = true;

        
        // 300 clones of srcetest, parented here, with matching zeroed entries in SourceIds and
        // SourcePlayFrame.
        for (int i = 0; i < 300; i++)
        {
            GameObject NewSource = Instantiate(srcetest.gameObject);
            NewSource.transform.parent = transform;
            Sources.Add(NewSource.GetComponent<AudioSource>());
            SourceIds.Add(0);
            SourcePlayFrame.Add(0);
        }
        defaultCharacterLayer = DefaultCharacterLayer;
        shadowCharacterLayer = ShadowCharacterLayer;
        // gpuai is switched on in Awake, then the random table is filled and uploaded once before
        // the first frame.
        gpuai = true;
        RandomValues = new float[10000];
        RandomValBuffer = new ComputeBuffer(10000, 4);
        GenerateRandom();
    }

    /// <summary>
    /// Runs after every Awake. It reads the music volume, creates the player collision plane and a
    /// one-ray GpuRays buffer, and reserves the count slots in a fixed order. It also sizes
    /// LocalAis and its GPU buffer and seeds LocalCounter. It needs Army.AiCompute and Camera.main
    /// to exist.
    /// </summary>
    void Start()
    {
        MusicVolume = PlayerPrefs.GetFloat("musicvolume", 0.8f);

        if (BattleMenu.ArmiesToSpawn!=null)
        {
            ShowScore = true;
        }

        // The camera-following plane is kept in a static so other scripts can reach it.
        LocalPlayerCollision = GameObject.CreatePrimitive(PrimitiveType.Plane).transform;
        LocalPlayerCollision.name = "Local collision";
        LocalPlayerCollision.gameObject.AddComponent<TestGridToCpu>().ObjectFollow = Camera.main.transform;

        // Created with one element so kernels 0 and 1 have a valid "GRays" binding before any ray
        // is queued.
        GpuRays = new ComputeBuffer(1,4 * 9);

        RayQue = new List<GpuRay>();

        Army.AiCompute.SetBuffer(0, "GRays",GpuRays);
        Army.AiCompute.SetBuffer(1, "GRays", GpuRays);

        // Reserves the slots in a fixed order; each returned id is later sent to the shader under
        // its own name.
        NoFightId = Army.GetCountSlot();
        SwordFightId = Army.GetCountSlot();
        GunFightId = Army.GetCountSlot();
        CrowdSoundId = Army.GetCountSlot();
        CrowdSmallId = Army.GetCountSlot();
        CurrentFlowingID = Army.GetCountSlot();
        LakeID = Army.GetCountSlot();
        playerDslot = Army.GetCountSlot();
        playerKslot = Army.GetCountSlot();
        HasRequested = false;
        // Starting at 2 makes the first readback request raise the id to 3, so new sounds are
        // those tagged 2 when the data comes back.
        CurrentSoundId = 2;
        LocalAis = new Army.GPUAi[MaxLocalAi];

        if (LocalAiBuffer!=null)
        {
            LocalAiBuffer.Dispose();
        }      
        // Any buffer left from a previous scene is disposed first. The new buffer starts with
        // MaxLocalAi default entries.
        LocalAiBuffer = Army.NewArmyBuffer(MaxLocalAi);
        LocalAiBuffer.SetData(LocalAis);

        Army.AiCompute.SetBuffer(1, "LocalAi", LocalAiBuffer);
        Army.AiCompute.SetInt("MaxSounds", MaxLocalAi);
        if (LocalCounter != null)
        {
            LocalCounter.Dispose();
        }
            // The one-int counter starts at 4.
            LocalCounter = new ComputeBuffer(1, 4);
        int[] givenCounter = new int[1];
        givenCounter[0] = 4;
        LocalCounter.SetData(givenCounter);

        Army.AiCompute.SetBuffer(1, "LocalCount", LocalCounter);
    }

    /// <summary>
    /// Rebinds the local AI buffer and counter to kernel 1 every frame. It snapshots and clears the
    /// render call count, and exposes LocalAis in the inspector through Localais.
    /// </summary>
    private void LateUpdate()
    {  if (damwait)
        {
          
            damwait = false;       
        }
        // Rebinding each frame keeps kernel 1 pointing at the current buffers even after another
        // script changes the bindings.
        Army.AiCompute.SetBuffer(1, "LocalAi", LocalAiBuffer);
        Army.AiCompute.SetBuffer(1, "LocalCount", LocalCounter);
        // Copying before zeroing makes RenderCalls show the calls counted between two LateUpdates.
        RenderCalls = renderCalls;
        renderCalls = 0;
        Localais = LocalAis;

        if (EnableSound == false) { return; }

    }

    /// <summary>
    /// Called by AsyncGPUReadback when the local AI buffer arrives. Results are ignored on error,
    /// during the first 13 warm-up frames (cnter ≤ 12) and outside play mode. Non-empty data is
    /// copied into a managed array, the next request is allowed, and the time since the previous
    /// result is recorded.
    /// </summary>
    static void OnCompleteReadback(AsyncGPUReadbackRequest request)
    {
        if (!request.hasError && cnter > 12 && Application.isPlaying )
        {
            data = request.GetData<Army.GPUAi>();
            if (data.Length>0)
            {
                // The NativeArray from GetData is only valid during the callback, so it is copied
                // into LocalAis with ToArray.
                LocalAis = data.ToArray();
                HasRequested = false;
                LocalAiUpdateDelta = LocalAiUpdateTimer;
                LocalAiUpdateTimer = 0;
            }
        }
        
    }

    /// <summary>
    /// Refills all 10000 random values in [0,1] and uploads them. Update calls it every frame, so
    /// the GPU gets a new table each frame.
    /// </summary>
    private void GenerateRandom()
    {
        for (int i = 0; i < RandomValues.Length; i++)
        {
            RandomValues[i] = UnityEngine.Random.value;
        }
        RandomValBuffer.SetData(RandomValues);       
    }

  

    /// <summary>
    /// Adds the army to the team with the same TeamNumber, or creates that team. The list is
    /// created if it is missing, so this may run before Awake.
    /// </summary>
    public static void AddTeam(Army army)
    {
        if (Teams == null)
        {
            Teams = new List<Team>();
        }

        int teamIndex = -1;
        // The search runs to the end, so if two teams shared a number the later one would receive
        // the army.
        for (int i = 0; i < Teams.Count; i++)
        {
            if (Teams[i].TeamNumber == army.Team)
            {
                teamIndex = i;
            }
        }

        if (teamIndex >= 0)
        {
            Teams[teamIndex].Armies.Add(army);
        }
        else
        {
            Team NewTeam = new Team();
            NewTeam.Armies = new List<Army>();
            NewTeam.Armies.Add(army);
            NewTeam.TeamNumber = army.Team;
            Teams.Add(NewTeam);
        }

    
    }

    /// <summary>
    /// Picks a playlist index and tries up to five draws to avoid repeating lastsong. A repeat is
    /// still possible, and with one song the result is always 0. With an empty playlist it returns
    /// 0 and leaves lastsong unchanged.
    /// </summary>
    private int GetRandomSong()
    {
        int c = 0;
        if (MusicPlaylist.Length != 0)
        {
            // Rounding lets value × Length reach Length, so the result is clamped. With 4 songs, a
            // value of 0.9 gives round(3.6) = 4, clamped to 3.
            c = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));

            // Each redraw replaces c only when it equals the previous song.
            if (c == lastsong)
            {
                c = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));
            }
            if (c == lastsong)
            {
                c = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));
            }
            if (c == lastsong)
            {
                c = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));
            }
            if (c == lastsong)
            {
                c = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));
            }
            lastsong = c;
        }


        return c;
    }

    public AudioClip[] MusicPlaylist;

    public AudioClip BeforeBattleSong;
    public AudioClip AfterBattleSong;
    AudioSource MusicSource;

    AudioSource musicSource1;
    AudioSource musicSource2;
    float startpresong;
    int lastsong;

    /// <summary>
    /// Runs one frame of the battle. The steps are, in order: music crossfade; player totals;
    /// splash buffer rebuild; optional AI debug picking; quit prompt keys; ambient fight, river and
    /// lake volumes; positional sound events from LocalAis and pool upkeep; a new readback request;
    /// inspector-to-static mirrors; new armies joining; the FPS measure; Army.SetAll and kill
    /// counts; the round-robin AI dispatch; and timing values for the next cycle.
    /// </summary>
    void Update()
    {
        
        // Music starts only once the battle has begun and the playlist's first entry is assigned.
        if (StartBattle && MusicPlaylist.Length !=0 && MusicPlaylist[0]!=null )
        {
            if (MusicSource!= null)
            {
                // The first song is chosen when the active source has no clip yet. Looping is
                // turned off so the switch below controls transitions.
                if (MusicSource.clip==null)
                {
                    MusicSource.loop = false;
                    MusicSource.clip = MusicPlaylist[GetRandomSong()];
                    MusicSource.Play();
                    MusicSource.volume = MusicVolume;

                }

                // Switches to the other source 4 seconds before the current clip ends, or as soon
                // as the battle is over and the after-battle song is not already active. The new
                // clip starts at once while the volumes below crossfade.
                if (MusicSource.time > MusicSource.clip.length - 4 || (BattleOver && MusicSource.clip != AfterBattleSong))
                {
                    if (MusicSource == musicSource1)
                    {
                        MusicSource = musicSource2;
                    }
                    else
                    {
                        MusicSource = musicSource1;
                    }

                    if (BattleOver==false)
                    {
                        MusicSource.clip = MusicPlaylist[GetRandomSong()];
                    }
                    else
                    {
                        MusicSource.clip = AfterBattleSong;
                    }
                   

                    MusicSource.Play();
                    
                }
                // The inactive source fades at 0.5 per second and the active one rises at 1 per
                // second up to MusicVolume. From 1.0, the old track reaches silence in about 2
                // seconds.
                if (musicSource1!= MusicSource)
                {
                    musicSource1.volume -= Time.deltaTime * 0.5f;
                }
                else
                {
                    if (musicSource1.volume < MusicVolume)
                    {
                        musicSource1.volume += Time.deltaTime;
                    }
                }
                if (musicSource2 != MusicSource)
                {
                    musicSource2.volume -= Time.deltaTime * 0.5f;
                }
                else
                {
                    if (musicSource2.volume < MusicVolume)
                    {
                        musicSource2.volume += Time.deltaTime;
                    }
                }
            }           
        }

        // Player totals are read only when armydata is longer than playerKslot, which is reserved
        // after playerDslot.
        Armydata = armydata;
        if (armydata != null)
        {
            // The shader is told the player slot ids every frame that the data is available.
            if (armydata.Length > playerKslot)
            {
                Army.AiCompute.SetInt("playerDslot", playerDslot);
                Army.AiCompute.SetInt("playerKslot", playerKslot);
                PlayerDamageTotal = armydata[playerDslot];
                PlayerKillsTotal = armydata[playerKslot];
            }
            playerDamageTotal = PlayerDamageTotal;
            playerKillsTotal = PlayerKillsTotal;
        }



        // Rebuilds the splash buffer once per frame at most, sized to the full list at 16 bytes
        // per entry, after any registration. The old buffer is disposed first.
        if (splashChange)
        {
            splashChange = false;
            if (SplashBuff != null)
            {
                SplashBuff.Dispose();
            }
            SplashBuff = new ComputeBuffer(SplashDamages.Count, 4 * 4);
            SplashBuff.SetData(SplashDamages);
        }

        lodQuality = LodQuality;

        if (LocalAiBuffer != null)
        {
            Army.AiCompute.SetBuffer(1, "LocalAi", LocalAiBuffer);
        }

        Army.AiCompute.SetBuffer(0, "GRays", GpuRays);
        Army.AiCompute.SetBuffer(1, "GRays", GpuRays);

        // AI debug picking. The first time it runs, it creates two GPUAi slots, the buffers and
        // two marker cubes. Kernel 9 runs every frame, and a left mouse release asks the shader to
        // select.
        if (AiDebugging.EnableAiDebug)
        {
            // An empty array marks that the debug resources have not been created yet.
            if (AiDebugging.AiDebuggingSelected.Length==0)
            {
                AiDebugging.AiDebuggingSelected = new Army.GPUAi[2];
                AiDebugging.RememberSelected = new ComputeBuffer(1,4);
                AiDebugging.DebugBuff = Army.NewArmyBuffer(2);
                AiDebugging.SelectorCube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                AiDebugging.SelectorCube.GetComponent<Renderer>().material.color = Color.red;
                AiDebugging.SelectedCube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                AiDebugging.SelectedCube.GetComponent<Renderer>().material.color = Color.green;
            }

            // Kernel 9 reads all AI, the navigation grid and the ground depth texture, and writes
            // two entries to the debug buffer.
            Army.AiCompute.SetBuffer(9, "ai", Army.AllAi);
            Army.AiCompute.SetBuffer(9, "debugai", AiDebugging.DebugBuff);
            Army.AiCompute.SetTexture(9, "Grid", NavGrid.AiGpuGrid);
            Army.AiCompute.SetTexture(9, "Ground", NavGrid.GroundDepthTex);

            Army.AiCompute.SetInt("selectdebugnow",0);

            Army.AiCompute.SetBuffer(9, "rememberselect", AiDebugging.RememberSelected);
            Army.AiCompute.SetVector("MyCamDir", Camera.main.transform.forward);

            // selectdebugnow is reset to 0 above, so selection is requested only on the frame the
            // mouse button is released.
            if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                Army.AiCompute.SetInt("selectdebugnow", 1);
            }

            // One thread group is dispatched, and the result is read back with a blocking GetData.
            Army.AiCompute.Dispatch(9, 1, 1, 1);


            AiDebugging.DebugBuff.GetData(AiDebugging.AiDebuggingSelected);
            // GPUAi stores ground position as 2D x/y, which maps to world x/z, with Height as
            // world y. Entry 0 places the red cube, and entry 1 places the green cube and becomes
            // Selected.
            AiDebugging.SelectorCube.position = new Vector3(AiDebugging.AiDebuggingSelected[0].Position.x, AiDebugging.AiDebuggingSelected[0].Height, AiDebugging.AiDebuggingSelected[0].Position.y);
            AiDebugging.SelectedCube.position = new Vector3(AiDebugging.AiDebuggingSelected[1].Position.x, AiDebugging.AiDebuggingSelected[1].Height, AiDebugging.AiDebuggingSelected[1].Position.y);
            AiDebugging.Selected = AiDebugging.AiDebuggingSelected[1];
        }
        // Escape or Backspace arms the quit prompt shown by OnGUI. Y then loads the main menu with
        // the cursor unlocked, and N cancels.
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Backspace))
        {
            ExitToMenu = true;
        }
        if (ExitToMenu)
        {
            if (Input.GetKeyUp(KeyCode.Y))
            {
                Cursor.lockState = CursorLockMode.None;
                SceneManager.LoadScene("MenuMain");
            }
            if (Input.GetKeyUp(KeyCode.N))
            {
                ExitToMenu = false;
            }
        }


        DisableVision = disableVision;

      



        // Fight and ambient counts are sampled when at least AiFrameSpread + 4 frames and 0.2
        // seconds have passed since the last sample. With a spread of 4, that is 8 frames.
        if (armydata != null)
        {
            
            getfightcounter++;
            fighttimer += Time.deltaTime;
            if (getfightcounter >= AiFrameSpread + 4 && fighttimer >= 0.2f)
            {
                getfightcounter = 0;
                fighttimer = 0;              

                // The slots must be within armydata; they were reserved in Start from the same
                // slot counter.
                NoIdFighting = armydata[NoFightId];
                SwordsFighting = armydata[SwordFightId];
                GunsFighting = armydata[GunFightId];
                PeopleTalking = armydata[CrowdSoundId];
                PeopleLocalTalking = armydata[CrowdSmallId];
                Lakes = armydata[LakeID];
                StreamsFlowing = armydata[CurrentFlowingID];

                // After sampling, kernel 2 is dispatched once with the slot ids so the GPU can
                // update these counts.
                Army.AiCompute.SetBuffer(2, "KillCounts", Army.KillCounts);
                Army.AiCompute.SetInt("gunsfighting", GunFightId);
                Army.AiCompute.SetInt("swordsfighting", SwordFightId);
                Army.AiCompute.SetInt("nofighting", NoFightId);
                Army.AiCompute.SetInt("crowdid", CrowdSoundId);
                Army.AiCompute.SetInt("crowsmalldid", CrowdSmallId);
                Army.AiCompute.SetInt("CurrentFlowingID", CurrentFlowingID);
                Army.AiCompute.SetInt("LakeID", LakeID);
                Army.AiCompute.Dispatch(2, 1, 1, 1);

            }
        }

        // aidelay counts Update calls; past 300 it clears TestFreezeBug below. LocalAiUpdateTimer
        // measures the time until the next readback completes.
        aidelay++;
        LocalAiUpdateTimer += Time.deltaTime;


        characterMipBias = CharacterMipBias;



        // After 300 frames, TestFreezeBug no longer blocks the second AI pass.
        if (aidelay>300)
        {
            TestFreezeBug = false;
        }

        // River loop tiers by flowing count: above 2000 selects 1, above 40000 selects 2, above
        // 200000 selects 3. Counts from 101 to 2000 leave the index at -1, so no river loop is
        // raised.
        if (StreamsFlowing> 100)
        {
            riversoundcurrent = -1;
            
            if (StreamsFlowing>2000)
            {
                riversoundcurrent = 1;
                
            }
             if (StreamsFlowing>40000)
            {
                riversoundcurrent = 2;
            }
             if (StreamsFlowing>200000)
            {
                riversoundcurrent = 3;
            }

            if (riversoundcurrent>=0)
            {
                // Loudness falls with camera height and stays longer for higher tiers. Tier 1 at
                // height 250 gives 1 - 250/1000 = 0.75, so the target volume is 0.45. At height
                // 1000 or more, tier 1 is silent.
                float camstrong = 1- Mathf.Min(1, (UEBSTwoLighting.CamHeight / (500*(riversoundcurrent+1))));
               

                if (RiverSounds[riversoundcurrent].isPlaying == false)
                {
                    RiverSounds[riversoundcurrent].Play();
                }
                RiverSounds[riversoundcurrent].volume = Mathf.Lerp(RiverSounds[riversoundcurrent].volume, 0.6f* camstrong, Time.deltaTime * 2);

            }
        }
        else
        {

            riversoundcurrent = -1;

        }

        // Every other playing river loop eases toward silence and is stopped once its volume is at
        // or below 0.01.
        for (int i = 0; i < RiverSounds.Length; i++)
        {
            if (riversoundcurrent != i && RiverSounds[i].isPlaying)
            {
                RiverSounds[i].volume = Mathf.Lerp(RiverSounds[i].volume, 0, Time.deltaTime);
                if (RiverSounds[i].volume <= 0.01f)
                {
                    RiverSounds[i].Stop();
                }
            }
        }

        // The lake loop's target volume is min(0.23, Lakes / 2000): 200 lake entries give 0.1, and
        // 460 or more give the 0.23 cap.
        if (Lakes > 0)
        {
            if (Lake.isPlaying == false)
            {
                Lake.Play();
            }
            // The volume eases quickly toward the target (rate 10 per second), and fades at rate 8
            // per second once Lakes drops to 0.
            float Lakevol = Mathf.Min(0.23f, (Lakes / 2000f));
            Lake.volume = Mathf.Lerp(Lake.volume, Lakevol, Time.deltaTime*10);
           
        }
        else
        {
            if (Lake.isPlaying)
            {
                Lake.volume = Mathf.Lerp(Lake.volume, 0, Time.deltaTime * 8);
                if (Lake.volume <= 0.01f)
                {
                    Lake.Stop();
                }
            }
        }
      

        // Camera height attenuation: 1 - min(0.5, h^1.5 / 1000). At height 100, 100^1.5 = 1000, so
        // the factor bottoms out at 0.5, and it never goes lower.
        float camvol = 1 - Mathf.Min(0.5f, (Mathf.Pow(UEBSTwoLighting.CamHeight, 1.5f) / 1000));

        float Smallvol = Mathf.Max(0.1f, (Mathf.Pow(UEBSTwoLighting.CamHeight, 1.5f) / 1500));

        // Gunfire fades half as fast with height. At 100 it is 1 - 1000/2000 = 0.5, and at 50
        // about 1 - 354/2000 ≈ 0.82.
        float gfightvol = 1 - Mathf.Min(0.5f, (Mathf.Pow(UEBSTwoLighting.CamHeight, 1.5f) / 2000));

        if (CrowdSource.isPlaying == false)
        {
            CrowdSource.Play();
        }

        // Each ambient target saturates at a count: 2000 for crowd talkers, 4 for nearby talkers,
        // 3000 for gunfire and 2000 for swords. It is then scaled by the inspector volume and
        // smoothed over time.
        crowdvol = Mathf.Lerp(crowdvol, (Mathf.Min(1, PeopleTalking / 2000f) * CrowdSoundVolume), Time.deltaTime * 2);

        crowdsmallvol = Mathf.Lerp(crowdsmallvol, (Mathf.Min(1, PeopleLocalTalking / 4f) * CrowdSoundVolume * 0.7f), Time.deltaTime * 1.5f);

        gunfightvol = Mathf.Lerp(gunfightvol, (Mathf.Min(1, GunsFighting / 3000f) * GunFightVolume), Time.deltaTime * 3);

        swordfightvol = Mathf.Lerp(swordfightvol, (Mathf.Min(1, SwordsFighting / 2000f) * SwordFightVolume), Time.deltaTime * 3);



        // The swords and both crowd loops use camvol, while gunfire uses its own gentler height
        // factor.
        CrowdSource.volume = crowdvol * camvol;
        CrowdSmallSource.volume = crowdsmallvol * camvol;
        GunfightSource.volume = gunfightvol * gfightvol;
        SwordfightSource.volume = swordfightvol * camvol;

        if (EnableSound)
        {


            float startdist = 12;
            float enddist = 22;
            Vector3 sourcepos= new Vector3();

            int libid = 0;
            Vector3 pos = Camera.main.transform.position;
            bool created = false;
            
            // Shown in the inspector only; it is not used below.
            AiSoundsPerFrame = LocalAis.Length / AiFrameSpread;


            // The delay bound is copied once so all events queued this frame use the same range.
            int Spreader = SoundSpread;
            for (int i = 0; i < LocalAis.Length; i++)
            {
                created = false;
                    
                // Only entries tagged with the previous request's id start sounds, so each
                // readback's events are played once, not on every frame until the next readback.
                if ((int)LocalAis[i].CurrentSound.y == CurrentSoundId - 1)
                {
                    // A negative Army field carries a sound library id directly as its absolute
                    // value. The local copy's Army is then overwritten with 0.
                    if (LocalAis[i].Army < 0)
                    {
                        libid = Mathf.Abs(LocalAis[i].Army);
                        LocalAis[i].Army = 0;
                    }
                    else
                    {
                        libid = AllArmies[LocalAis[i].Army].SoundLibrary;
                    }
                    
                                     
                    // The sound is placed at the unit's ground x/z, 1.5 units above its Height.
                    sourcepos.x = LocalAis[i].Position.x;
                    sourcepos.y = LocalAis[i].Height+1.5f;
                    sourcepos.z =  LocalAis[i].Position.y;

                    // Sound codes come from CurrentSound.x: 0 idle, 2 swing or fire, 3 melee hit,
                    // 4 death, 5 block hit, 10 arrow hit. Adding 0.1 before truncating makes a
                    // value like 2.9999 read as 3 rather than 2.
                    if ((int)(LocalAis[i].CurrentSound.x +0.1f )== 0 && AllSoundLibraries[libid].IdleDialog.Length != 0)
                    {
                        Sources[CurrentSource].clip = AllSoundLibraries[libid].IdleDialog[(int)(UnityEngine.Random.value * AllSoundLibraries[libid].IdleDialog.Length)];
                        Sources[CurrentSource].transform.position = sourcepos;
                        Sources[CurrentSource].maxDistance = 40;
                        Sources[CurrentSource].volume = 0.65f* AllSoundLibraries[libid].VoiceVolumeMult;
                        Sources[CurrentSource].pitch = 0.85f + UnityEngine.Random.value* 0.15f + AllSoundLibraries[libid].PitchAdd;
                        // Each sound waits a random number of frames, between 0 and Spreader,
                        // before playing, so events arriving in one readback do not all start
                        // together.
                        SourcePlayFrame[CurrentSource] = UnityEngine.Random.value* Spreader;
                        SourceIds[CurrentSource] = i;
                        created = true;

                    }
                    // Swing, fire and hit sounds use the short ring, so a new one may reuse a
                    // source still playing an older short clip.
                    if ((int)(LocalAis[i].CurrentSound.x + 0.1f) == 2 && AllSoundLibraries[libid].SwingFire.Length != 0)
                    {
                        
                        Sources[CurrentSourceShort].maxDistance = 40+ AllSoundLibraries[libid].RangeAdd;

                        Sources[CurrentSourceShort].clip = AllSoundLibraries[libid].SwingFire[(int)(UnityEngine.Random.value * AllSoundLibraries[libid].SwingFire.Length)];
                        Sources[CurrentSourceShort].transform.position = sourcepos;
                        Sources[CurrentSourceShort].volume = 0.45f;
                        // The pitch spread centers on FirePitchVar. With 0.25, the pitch falls
                        // between 0.875 and 1.15.
                        Sources[CurrentSourceShort].pitch = (1 - AllSoundLibraries[libid].FirePitchVar*0.5f) + UnityEngine.Random.value* AllSoundLibraries[libid].FirePitchVar*1.1f ;
                        SourcePlayFrame[CurrentSourceShort] = UnityEngine.Random.value* Spreader;
                        SourceIds[CurrentSourceShort] = i;
                        // The short ring wraps after ShortClipSoundReserve - 2. With 60, indices 0
                        // to 58 are used.
                        if (CurrentSourceShort < ShortClipSoundReserve - 2)
                        {
                            CurrentSourceShort++;
                        }
                        else
                        {
                            CurrentSourceShort = 0;
                        }
                    }
                    if ((int)(LocalAis[i].CurrentSound.x+0.1f) == 3 && AllSoundLibraries[libid].HitMelee.Length != 0)
                    {
                        Sources[CurrentSourceShort].maxDistance = 40 + AllSoundLibraries[libid].RangeAdd;

                        Sources[CurrentSourceShort].clip = AllSoundLibraries[libid].HitMelee[(int)(UnityEngine.Random.value *  AllSoundLibraries[libid].HitMelee.Length)];
                        Sources[CurrentSourceShort].transform.position = sourcepos;
                        Sources[CurrentSourceShort].volume = 0.4f;
                        Sources[CurrentSourceShort].pitch = 0.8f + UnityEngine.Random.value* 0.35f  ;
                        SourcePlayFrame[CurrentSourceShort] = UnityEngine.Random.value* Spreader;
                        SourceIds[CurrentSourceShort] = i;
                        if (CurrentSourceShort < ShortClipSoundReserve - 2)
                        {
                            CurrentSourceShort++;
                        }
                        else
                        {
                            CurrentSourceShort = 0;
                        }
                    }
                    // Block and arrow hits draw from the shared clip arrays, not the library, but
                    // still take RangeAdd from the library.
                    if ((int)(LocalAis[i].CurrentSound.x + 0.1f) == 5 && HitBlockSounds.Length != 0)
                    {
                        RangeHitCount++;

                        Sources[CurrentSourceShort].maxDistance = 40 + AllSoundLibraries[libid].RangeAdd;

                        Sources[CurrentSourceShort].clip = HitBlockSounds[(int)(UnityEngine.Random.value * HitBlockSounds.Length)];
                        Sources[CurrentSourceShort].transform.position = sourcepos;
                        Sources[CurrentSourceShort].volume = 0.45f;
                        Sources[CurrentSourceShort].pitch = 0.8f + UnityEngine.Random.value * 0.35f;
                        SourcePlayFrame[CurrentSourceShort] = UnityEngine.Random.value* Spreader;
                        SourceIds[CurrentSourceShort] = i;
                        if (CurrentSourceShort < ShortClipSoundReserve - 2)
                        {
                            CurrentSourceShort++;
                        }
                        else
                        {
                            CurrentSourceShort = 0;
                        }
                    }
                    // Arrow hits are louder (0.8) than other combat clips, and like block hits
                    // they count toward HitOverLoad.
                    if ((int)(LocalAis[i].CurrentSound.x +0.1f)== 10 && ArrowHit.Length != 0)
                    {
                        RangeHitCount++;


                        Sources[CurrentSourceShort].maxDistance = 40 + AllSoundLibraries[libid].RangeAdd;

                        Sources[CurrentSourceShort].clip = ArrowHit[(int)(UnityEngine.Random.value * ArrowHit.Length)];
                        Sources[CurrentSourceShort].transform.position = sourcepos;
                        Sources[CurrentSourceShort].volume = 0.8f;
                        Sources[CurrentSourceShort].pitch = 0.8f + UnityEngine.Random.value * 0.35f;
                        SourcePlayFrame[CurrentSourceShort] = UnityEngine.Random.value* Spreader;
                        SourceIds[CurrentSourceShort] = i;
                        if (CurrentSourceShort < ShortClipSoundReserve - 2)
                        {
                            CurrentSourceShort++;
                        }
                        else
                        {
                            CurrentSourceShort = 0;
                        }
                    }

                    // Death sounds use the voice ring, like idle dialog, with a fixed range of 40.
                    if ((int)(LocalAis[i].CurrentSound.x+0.1f)== 4 && AllSoundLibraries[libid].DeathSounds.Length != 0)
                    {
                        Sources[CurrentSource].maxDistance = 40;

                        Sources[CurrentSource].clip = AllSoundLibraries[libid].DeathSounds[(int)(UnityEngine.Random.value * AllSoundLibraries[libid].DeathSounds.Length)];
                        Sources[CurrentSource].transform.position = sourcepos;
                        Sources[CurrentSource].volume = 0.7f* AllSoundLibraries[libid].VoiceVolumeMult;
                        Sources[CurrentSource].pitch = 0.9f + UnityEngine.Random.value * 0.2f;
                        SourcePlayFrame[CurrentSource] = UnityEngine.Random.value* Spreader;
                        SourceIds[CurrentSource] = i;
                        created = true;
                    }

                    // The voice ring advances once per entry that started a voice clip. Past the
                    // last pool index it wraps to ShortClipSoundReserve.
                    if (created)
                    {
                        
                        if (CurrentSource < Sources.Count - 1)
                        {
                            CurrentSource++;
                        }
                        else
                        {
                            CurrentSource = ShortClipSoundReserve;
                        }
                           
                    }
                }
            }

            // Every 0.2 seconds, reports whether more than 8 block or arrow hits were started in
            // the window, then resets the count.
            if (httime >= 0.2f)
            {
                httime = 0;
                if (RangeHitCount >8)
                {
                    Army.AiCompute.SetBool("HitOverLoad",true);
                }
                else
                {
                    Army.AiCompute.SetBool("HitOverLoad", false);
                }
                RangeHitCount = 0;
            }
            httime += Time.deltaTime;

            
            // Upkeep for every pool source: count down pending starts, bend pitch in slow motion,
            // move playing sources with their unit, pick the mixer group by distance, and count
            // how many are playing.
            float dist = 0;
            SoundsPlaying = 0;
            float frameDelta = Time.deltaTime;
            Vector3 v = new Vector3();
            for (int i = 0; i < Sources.Count; i++)
            {
                
                    // A countdown below 1 still triggers: it drops to zero or below on the next
                    // frame and Play is called then.
                    if (Sources[i].isPlaying || SourcePlayFrame[i] > 0)
                    {
                        if (SourcePlayFrame[i] > 0)
                        {
                            SourcePlayFrame[i]--;
                            if (SourcePlayFrame[i] <= 0)
                            {
                                Sources[i].Play();
                            }


                            // Below 0.9 time scale, the pitch is set to the time scale, so sounds
                            // slow with the game; it is not restored here.
                            if (Time.timeScale <0.9f)
                            {
                                Sources[i].pitch = Time.timeScale;
                            }
                        
                    }
                        if (Sources[i].isPlaying)
                        {

                            // A playing source follows its unit: the 2D move x/y plus the physics
                            // force x/z, times this frame's delta, is added to the source's world
                            // x/z.
                            if (LocalAis[SourceIds[i]].CurrentMove.magnitude > 0.1)
                            {
                                v.x = (LocalAis[SourceIds[i]].CurrentMove.x + LocalAis[SourceIds[i]].PhysicsForce.x) * frameDelta;
                                v.z = (LocalAis[SourceIds[i]].CurrentMove.y + LocalAis[SourceIds[i]].PhysicsForce.z) * frameDelta;
                               
                                Sources[i].transform.position += v;
                            }

                            SoundsPlaying++;

                            // The mixer group switches at 12 and 22 units from the camera position
                            // read before the event loop.
                            dist = Vector3.Distance(Sources[i].transform.position, pos);
                            if (dist > startdist)
                            {
                                if (dist > enddist)
                                {
                                    Sources[i].outputAudioMixerGroup = distantsound;
                                }
                                else
                                {
                                    Sources[i].outputAudioMixerGroup = SEMIdistantsound;
                                }

                            }
                            else
                            {
                                Sources[i].outputAudioMixerGroup = Default;
                            }

                        }



                    }


                // Runs on every iteration, so the value left for the shader after the loop is the
                // full count of playing sources.
                Army.AiCompute.SetInt("SoundsPlaying", SoundsPlaying);
            }
            // A new readback is requested only when none is pending, after warm-up, and with sound
            // on. The id is raised so the shaders tag the next events with a new value.
            if (HasRequested == false && cnter > 12 && EnableSound)
            {
                request = AsyncGPUReadback.Request(LocalAiBuffer, OnCompleteReadback);
                HasRequested = true;
                // CurrentSoundId is raised at the same time as the request, so events from the
                // returning data carry CurrentSoundId - 1.
                CurrentSoundId += 1;
                Army.AiCompute.SetInt("GlobalSoundPlayId", CurrentSoundId);
                Army.AiCompute.SetInt("GlobalSoundPlayId", CurrentSoundId);
                ProjectileSettings.ProjectileCompute.SetInt("GlobalSoundPlayId", CurrentSoundId);
            }

        }
        // Holding L and O together loads the DesertMap scene.
        if (Input.GetKey(KeyCode.L))
        {
            Debug.Log("L HELD");
            if (Input.GetKey(KeyCode.O))
            {
                Debug.Log("O HELD");
                SceneManager.LoadScene("DesertMap");
            }
        }


        // Inspector values are pushed to the statics that other scripts read.
        freezeAll = FreezeAll;
        freezeRendering = FreezeRendering;
        freezeAnim = FreezeAnim;
        freezeLod = FreezeLod;

        defaultCharacterLayer = DefaultCharacterLayer;
        shadowCharacterLayer = ShadowCharacterLayer;

        DisableGetData = disableGetData;
        // The random table is refreshed every frame, after the sound code has used
        // UnityEngine.Random.
        GenerateRandom();

        cnt++;

        // Armies queued during the last frame join the end of AllArmies here, keeping their queue
        // order and the indices already held by others.
        if (AddArmy.Count > 0)
        {
            for (int i = 0; i < AddArmy.Count; i++)
            {
                AllArmies.Add(AddArmy[i]);
            }           
            AddArmy.Clear();
        }

        // The real frame rate is measured over windows of at least 0.5 unscaled seconds. Example:
        // 30 frames in 0.5 seconds gives 60.
        adddelta += Time.realtimeSinceStartup - truetime;
        counter++;
        if (adddelta >= 0.5f)
        {
            truefps = counter / adddelta;
            adddelta = 0;
            counter = 0;
        }

        truetime = Time.realtimeSinceStartup;

        fpcount += Time.deltaTime;
        TrnsDeltCount1 += Time.deltaTime;
        AiDeltCount2 += Time.deltaTime;
        AiDeltCount1 += Time.deltaTime;
        AiDeltCount3 += Time.deltaTime;
       

        // Army.SetAll is called every frame.
        Army.SetAll();
        // For the first 16 frames only the counter advances. Army.RequestKillCounts starts after that.
        if (cnter > 15)
  
        {
            Army.RequestKillCounts();
        }
        else
        {
            cnter++;
        }


        int threadsUsed = 0;

        // Per-frame AI budget: total AI over min(army count, AiFrameSpread). With three armies of
        // 1000 and a spread of 4, it is 3000 / 3 = 1000. With no armies the total is 0.
        GoalAiPerFrame = 0;
        for (int i = 0; i < AllArmies.Count; i++)
        {
            GoalAiPerFrame += AllArmies[i].TotalAi;
        }
        if (AllArmies.Count > 0)
        {
            // Limiting the divisor to the army count means a single army gets its whole TotalAi as
            // the budget.
            GoalAiPerFrame = GoalAiPerFrame / Mathf.Min(AllArmies.Count, AiFrameSpread);
        }
        else
        {
            GoalAiPerFrame = GoalAiPerFrame / AiFrameSpread;
        }

        bool DataRecieved = false;
        // Water damage is flagged after 0.5 seconds and applied at the next completed AI cycle.
        waterdamage += Time.deltaTime;
        if (waterdamage > 0.5f)
        {
            dowatdam = true;
        }
        // After six warm-up frames, resumes the round-robin at lastend. Each army runs only while
        // CountedAi is below the budget, and lastend advances per run.
        if (cnter > 5)
        {
           
            for (int i = lastend; i < AllArmies.Count; i++)
            {
               // Army.SetArmyData is called once, before the first army 0 dispatch.
               if (i==0 && setarmystart)
                {
                    Army.SetArmyData();
                    setarmystart = false;
                }

                // Armies skipped for lack of budget do not advance lastend, so the next frame
                // resumes with them.
                if (CountedAi< GoalAiPerFrame)
                {
                    AllArmies[i].RunGpuAi();
                    threadsUsed++;

                    // Running the last army completes a cycle. lastend wraps to 0, and
                    // DataRecieved starts the end-of-cycle work below.
                    if (i >= AllArmies.Count - 1)
                    {
                        lastend = 0;
                        DataRecieved = true;
                        // A pending color regeneration runs for every army once, at the end of a
                        // cycle.
                        if (Army.GenerateColors == true)
                        {
                            Army.GenerateColors = false;
                            for (int c = 0; c < AllArmies.Count; c++)
                            {
                                AllArmies[c].Gpucolors();
                            }
                        }
                    }
                    else
                    {
                        lastend++;
                    }
                }
                
               
                
            }
        }

        if (FreezeAi == false && TestFreezeBug == false)
        {
            // After a full cycle, another pass starts from army 0 in the same frame, still limited
            // by the budget. Then nav damage is cleared, water damage is signalled, and queued
            // rays are uploaded.
            if (DataRecieved)
            {
                clearcount++;
                damwait = true;
                // The loop starts at 0 rather than lastend, and each run moves lastend forward for
                // the next frame.
                for (int i = 0; i < AllArmies.Count; i++)
                {
                    if (CountedAi < GoalAiPerFrame)
                    {
                        AllArmies[i].RunGpuAi();
                        threadsUsed++;


                        if (i >= AllArmies.Count - 1)
                        {
                            lastend = 0;
                        }
                        else
                        {
                            lastend++;
                        }
                           
                        
                    }


                }

                // NavGrid.ClearDamage is called once per completed cycle.
                NavGrid.ClearDamage();
                // WaterDamage is true for only one cycle every 0.5 seconds or more; otherwise it
                // is set false.
                if (dowatdam)
                {
                    waterdamage = 0;
                    dowatdam = false;
                    Army.AiCompute.SetBool("WaterDamage", true);
                }
                else
                {
                    Army.AiCompute.SetBool("WaterDamage", false);
                }


                // Queued rays are uploaded in one buffer sized to the queue (36 bytes each),
                // rebound to kernel 1, and the queue is emptied.
                if (RayRequest)
                {
                    Army.AiCompute.SetInt("RayCount", RayQue.Count);
                    GpuRays.Dispose();
                    // The queue holds at least one ray here because RayRequest is only set next to
                    // an Add, so the buffer count is never zero.
                    GpuRays = new ComputeBuffer(RayQue.Count, 9 * 4);
                    GpuRays.SetData(RayQue);

                    Army.AiCompute.SetBuffer(1, "GRays", GpuRays);
                    RayRequest = false;
                    RayQue.Clear();
                }
                else
                {
                    // Without a request, the shader sees zero rays and any leftover entries are
                    // dropped.
                    Army.AiCompute.SetInt("RayCount", 0);
                    if (RayQue.Count>0)
                    {
                        RayQue.Clear();
                    }
                }
            }
               


            // Divider is AiFrameSpread limited to the army count, and stays AiFrameSpread with no
            // armies.
            float Divider = AiFrameSpread;

            if (AllArmies.Count > 0)
            {
                Divider = Mathf.Min(AllArmies.Count, Divider);
            }
            CountedAi = 0;

            // Each army steps roughly once every Divider frames, so its step covers that many
            // frames, capped at 0.15. At 60 FPS with a divider of 4, the step is about 0.0667.
            WorldDelta = Mathf.Min(0.15f, Time.deltaTime * Divider);

            // Lerp is 0.8 / Divider: 0.2 for a divider of 4, 0.8 for a single army.
            Lerp = 1 / Divider * 0.8f;

            
        }
    }



    /// <summary>
    /// Draws the text in black, then again in the current GUI color, shifted up and left by
    /// ceil(FontSize / 12) pixels (2 pixels for size 20), for a drop shadow. The label font size
    /// and the GUI color are restored afterwards.
    /// </summary>
    public static void ShadowLabel(Rect rect, string text, int FontSize)
    {
        
        int size = GUI.skin.label.fontSize;
        GUI.skin.label.fontSize = FontSize;
        Color orig = GUI.color;
        GUI.color = Color.black;
        GUI.Label(rect, text);
        
        // Moving xMin and yMin shifts the text and shrinks the rect by the same amount, so
        // wrapping may differ slightly from the shadow.
        rect.xMin -= Mathf.CeilToInt(FontSize / 12f);
        rect.yMin -= Mathf.CeilToInt(FontSize / 12f);
        GUI.color = orig;
        GUI.Label(rect, text);
        
        GUI.skin.label.fontSize = size;
        
    }

    /// <summary>
    /// Draws the quit prompt, an optional large FPS readout, stats and the team score. It also
    /// decides BattleOver, which Update reads to switch the music. Teams must be non-null whenever
    /// ShowStats or ShowScore is on.
    /// </summary>
    private void OnGUI()
    {
        // Shown while the quit prompt is armed; the Y and N keys are handled in Update.
        if (ExitToMenu)
        {
            ShadowLabel(new Rect(Screen.width / 2 - 60, Screen.height / 2, 400, 40), "Are you sure you want to quit to menu? Y/N", 20);           
        }
        // The large FPS readout uses the same black-then-color offset as ShadowLabel, at font size
        // 40, with a 4-pixel shift.
        if (ShowBigFps)
        {
            int size = GUI.skin.label.fontSize;
            GUI.skin.label.fontSize = 40;
            Color orig = GUI.color;
            GUI.color = Color.black;
            GUI.Label(new Rect((Screen.width / 2) - 200, (Screen.height / 1.4f) , 800, 60), "Game FPS: " + (int)truefps);
            GUI.color = orig;
            GUI.Label(new Rect((Screen.width / 2) - 196, (Screen.height / 1.4f)-4, 800, 60), "Game FPS: " + (int)truefps);
            GUI.skin.label.fontSize = size;
        }
        if (ShowStats || ShowScore)
        {
           
            if (ShowStats)
            {
                GUI.Label(new Rect(10, 10, 200, 30), "Game FPS: " + (int)truefps);
                GUI.Label(new Rect(10, 30, 200, 30), "Resolution: " + Screen.width + "X" + Screen.height);
                GUI.Label(new Rect(10, 50, 200, 30), "Lighting Quality: " + UEBSTwoLighting.LightQuality);

            }


            // The score column starts 400 pixels from the right edge; ShowScore recalculates it
            // with the screen scale.
            int ycount = 10;
            int xcount = Screen.width - 400;

            int WinnerTeam = 0;
            int TeamsDead = 0;
            // A team counts as dead when its armies have no troops left (units less deaths).
            // WinnerTeam ends up as the last team with a positive sum.
            for (int i = 0; i < Teams.Count; i++)
            {
                int Remaining = 0;
                for (int c = 0; c < Teams[i].Armies.Count; c++)
                {                  
                    Remaining += Teams[i].Armies[c].TotalAi - Teams[i].Armies[c].Dead;                 
                }
                if (Remaining<=0)
                {
                    TeamsDead++;
                }
                if (Remaining>0)
                {
                    WinnerTeam = i;
                }

            }

            if (StartBattle )
            {
                // The battle is over when at most one team is left standing. The label reads the
                // unit name from that team's first army; with no team left, none is named.
                if (TeamsDead >= Teams.Count-1)
                {
                    BattleOver = true;
                    if (TeamsDead < Teams.Count)
                        ShadowLabel(new Rect((Screen.width / 2) - 200, (Screen.height / 2.6f), 800, 60), "Team " + (WinnerTeam + 1) + " (" + Teams[WinnerTeam].Armies[0].BattleUnitSetting.UnitName + ") Won!", 40);
                }
                else
                {
                    BattleOver = false;
                }
            }
            else
            {
                if (!FlyCam.CinematicMode)
                {
                    ShadowLabel(new Rect((Screen.width / 2) - 200, (Screen.height / 3f), 800, 60), "Press K To Start Battle", 40);
                }
               
            }

            if (ShowScore)
            {
                // The score layout scales with screen height. At 1080 pixels, scale is 1.08,
                // giving font size 17, rows 21 pixels apart and the column 432 pixels from the
                // right.
                float scale = Screen.height / 1000f;
                xcount = (int)(Screen.width - 400 * scale);
                Color or = GUI.color;
                int size = GUI.skin.label.fontSize;
                GUI.skin.label.fontSize = (int)(16 * scale);
                for (int i = 0; i < Teams.Count; i++)
                {
                    // Totals are rebuilt from the armies on every GUI pass, so Team.TotalKills and
                    // Team.Remaining always hold the latest drawn values.
                    Teams[i].Remaining = 0;
                    Teams[i].TotalKills = 0;
                    for (int c = 0; c < Teams[i].Armies.Count; c++)
                    {
                        Teams[i].TotalKills += Teams[i].Armies[c].TotalKills;
                        Teams[i].Remaining += Teams[i].Armies[c].TotalAi - Teams[i].Armies[c].Dead;
                    }
                   
                    if (!FlyCam.CinematicMode)
                    {
                        GUI.color = Color.black;
                        GUI.Label(new Rect(xcount, ycount, 1000, 20 + scale * 10), "Team " + (i + 1) + ".  Total Kills: " + Teams[i].TotalKills + ". Troops remaining: " + Teams[i].Remaining);
                        GUI.color = or;
                        // The colored copy is offset right by scale + 1 and up by 1 pixel from the
                        // black one.
                        GUI.Label(new Rect(xcount + (scale + 1), ycount - 1, 1000, 20 + scale * 10), "Team " + (i + 1) + ".  Total Kills: " + Teams[i].TotalKills + ". Troops remaining: " + Teams[i].Remaining);
                    }
                    ycount += (int)(20* scale);
                }
                GUI.skin.label.fontSize = size;
                GUI.color = or;
            }
        }
    }

    /// <summary>
    /// AI debug state is created lazily by Update when EnableAiDebug is on and the selection array
    /// is empty. OnDestroy disposes its two buffers.
    /// </summary>
    [System.Serializable]
    public class AiDebug
    {
        public bool EnableAiDebug;
        public Army.GPUAi Selected;
        public Army.GPUAi[] AiDebuggingSelected;
        public ComputeBuffer DebugBuff;
        public ComputeBuffer RememberSelected;
        public Transform SelectorCube;
        public Transform SelectedCube;
    }

    public AiDebug AiDebugging;

    public void ExecuteGPUAi()
    {
    }

}
