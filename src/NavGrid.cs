/*
 * Builds and runs a GPU navigation grid for battles. Create renders walkable ground heights and a
 * no-walk mask from an overhead orthographic camera, then compute kernels turn them into an
 * obstacle grid and per-team distance fields. Each frame, Update runs path-search passes,
 * refreshes one block of obstacles per pass, and takes turns running order searches (FullSearch)
 * for targets registered through AddTarget; a blood and liquid simulation steps on a 0.025 second
 * timer. Textures and the grid origin live in static fields, so static search, damage and readback
 * methods and other classes share one grid. OnDestroy releases all of it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using System.Linq;

public class NavGrid : MonoBehaviour
{
    /// <summary>
    /// When set and ArmyDistance is below Size, Awake moves the grid corner to GridCornerFit and
    /// shrinks Size to ArmyDistance.
    /// </summary>
    public static bool FitGridToArmies;
    public static float ArmyDistance;
    public static Vector3 GridCornerFit;
    /// <summary>
    /// Cells per side; every grid texture is Size by Size, so Size 1000 with GridWidth 1 covers
    /// 1000 by 1000 world units.
    /// </summary>
    public int Size = 1000;
    public int DepthTexRes = 2048;
    public bool DisableNavigationInitialize;
    /// <summary>
    /// Corner, in cells, of the next obstacle block that kernel 0 refreshes; each navigation pass
    /// in Update moves it on by one block.
    /// </summary>
    public Vector2 CurrentUpdate;
    public bool PauseNav;
    /// <summary>
    /// Side of each refreshed obstacle block as a fraction of Size: 0.05 of 1000 gives 50-cell
    /// blocks, so the whole grid is covered after 400 passes.
    /// </summary>
    public float GridObstacleUpdateSpeed = 0.05f;
    /// <summary>
    /// Static copies of the inspector limits, read by the static AddTarget; Awake sets them and
    /// Update refreshes them while GridNavOrder exists.
    /// </summary>
    public static int maxActiveTargets;
    public static int maxActiveTargetSearches;
    public int MaxActiveTargets = 30;
    public int MaxActiveTargetSearches = 10;
    public int StartSearch;
    public static int startSearch;
    public Texture BloodTile;
    public ComputeShader NavGpu;
    public static ComputeShader navGpu;
    public ComputeShader LiquidPhysics;
    public static ComputeShader liquidPhysics;
    public bool EnableLiquidPhysics;
    public bool LiquidVolumes;
    public bool AiLiquidInteract;
    public static bool aiLiquidInteract;
    /// <summary>
    /// Seconds since liquid particle spawning was last switched on; compared with ParticleSpawnRate
    /// on simulation ticks.
    /// </summary>
    float pspawn;
    public static int SplashDamageSlotCount;
    public ProjectileSettings SplashParticle;
    public float ParticleSpawnRate = .25f;
    public bool StressTest;
   
    public float GridWidth = 1;
    /// <summary>
    /// Highest cell index GetGrid returns, Size*Size - 1.
    /// </summary>
    public static int total;
    /// <summary>
    /// Grid origin for world-to-cell maths: the rounded transform position moved half a cell toward
    /// -x and +z.
    /// </summary>
    public static Vector3 gpos;
    /// <summary>
    /// us holds GridWidth and gs holds Size, the row stride used by GetGrid.
    /// </summary>
    public static float us;
    public static float gs;
    public static int size = 1000;
    public LayerMask Walkable;
    public LayerMask NotWalkable;
    public LayerMask DynamicObstacles;
    private Color[] Depth;
    public static bool AcceleratePaths;
    /// <summary>
    /// Frames counted in accelerated mode; past 2000 Update turns AcceleratePaths off.
    /// </summary>
    int accounter;
    private static Stopwatch sw;
    int Check = 0;
    Vector4[] Stuff;
    Texture2DArray Grids;
    public bool DebugGrid;
    public Terrain terr;
    public Shader shad;
    public int MaxAis = 4;
    private TerrainData td;

    public Texture TerrainHeight;
    public static List<PointLightTwoD> PointLights;
    public static NavGrid ActiveGrid;
    float lastpx;
    bool fade;
    public static RenderTexture GroundDepthTex;
    public static RenderTexture PointLightsTwoD;
    public static RenderTexture GridNav;
    public static RenderTexture GridNavOrder;
    public RenderTexture gridNavOrder;
    public RenderTexture gridNav;
    public static RenderTexture GridNavDirection;
    public static RenderTexture NavOrderDirection;
    public RenderTexture navOrderDirection;
    public static RenderTexture AiGpuGrid;
    bool startpath;

    public static RenderTexture BloodSplat;

    public RenderTexture pointLightsTwoD;

    public RenderTexture bloodSplat;
    public RenderTexture bloodSplatread;
    public RenderTexture DynamicGrid;
    public RenderTexture GroundDepth;
    public RenderTexture NoWalk;
    public static RenderTexture LiquidVolumeTex;
    public static RenderTexture LiquidVolumeFloat;
    public static RenderTexture DamageGrid;
    public static RenderTexture DamageGridWrite;
    public static RenderTexture damageGrid1;
    public static RenderTexture damageGrid2;
    /// <summary>
    /// Selects which damage texture ClearDamage clears next: at 0 it clears damageGrid2 and reads
    /// damageGrid1, at 1 the reverse.
    /// </summary>
    public static int currentdamage = 0;
    public RenderTexture LiquidVolumeCurrent;
    public static RenderTexture LiquidColor;
    public RenderTexture gridNavDirection;
    /// <summary>
    /// Frames the navigation block has run; search passes start after the tenth.
    /// </summary>
    int stcnt;
    /// <summary>
    /// Team searched next once the all-teams phase is over, cycling through ThreadManager.Teams.
    /// </summary>
    int currentteam;
    int gcount;
    /// <summary>
    /// Start sets createnow so that Create runs from the first Update.
    /// </summary>
    bool createnow;
    int cwait;
    float ltimer;
    /// <summary>
    /// Targets indexed by their Team slot, filled and overwritten in turn by AddTarget.
    /// </summary>
    public static List<Target> TargetList;
    public static List<Target> targetList;
    public static int ActiveTargets;
    public static int ActiveSearchTarget;
    /// <summary>
    /// Next TargetList index considered for FullSearch; it keeps its place across passes and
    /// frames.
    /// </summary>
    int curtarg;
    public static ComputeBuffer OrderBuffer;
    /// <summary>
    /// Set from outside to ask for one updateDynamicGrid on the next Update; cleared before the
    /// render.
    /// </summary>
    public static bool UpdateDynamicGrid;
    bool enablethreadmanage;
    private static Camera Cam;
    private static double tm;
    private float txscroll;
    public static List<LiquidEmmitter> LiquidEmmitters;
    private ComputeBuffer emitbuff;
    /// <summary>
    /// Emitter count at the last buffer rebuild, taken after lake emitters are removed.
    /// </summary>
    private int lastemitcount;
    private float timebaked;
    /// <summary>
    /// Forces the emitter buffer to be rebuilt on the next tick even when the count is unchanged.
    /// </summary>
    public static bool UpdateEmitters;

    /// <summary>
    /// Releases render textures and compute buffers, then resets total, PointLights, ActiveGrid and
    /// the gsize global, so the statics no longer point at this grid.
    /// </summary>
    private void OnDestroy()
    {
        // The liquid textures exist only once liquid volumes were on.
        if (LiquidColor != null)
            LiquidColor.Release();
        DamageGrid.Release();
        if (LiquidVolumeTex != null)
        {
            LiquidVolumeFloat.Release();
            LiquidVolumeTex.Release();
        }
        navOrderDirection = null;
        NavOrderDirection.Release();
        Destroy(NavOrderDirection);
        AiGpuGrid.Release();
        gridNavDirection = null;
        GridNavDirection.Release();
        gridNavOrder = null;
        GridNavOrder.Release();
        Destroy(GridNavOrder);
        gridNavDirection = null;
        GridNav.Release();
        GroundDepthTex.Release();
        GroundDepth.Release();
        PointLightsTwoD.Release();
        bloodSplat = null;
        BloodSplat.Release();
        DynamicGrid.Release();
        if (hlftest != null)
            hlftest.Release();
        if (LiquidVolumeCurrent != null)
            LiquidVolumeCurrent.Release();
        Destroy(hlftest);
        Destroy(DynamicGrid);
        Destroy(LiquidVolumeCurrent);
        Destroy(LiquidColor);
        Destroy(DamageGrid);
        Destroy(LiquidVolumeFloat);
        Destroy(LiquidVolumeTex);
        OrderBuffer.Dispose();
        DamageGridWrite.Release();
        Destroy(DamageGridWrite);
        bloodSplatread.Release();
        Destroy(bloodSplatread);
        NoWalk.Release();
        Destroy(NoWalk);
        if (emitbuff != null) emitbuff.Dispose();
        if (GHeights != null) GHeights.Dispose();
        // Shaders get gsize as the grid width in Update; it is zeroed here together with the grid.
        Shader.SetGlobalFloat("gsize", 0);
        Destroy(AiGpuGrid);
        Destroy(GridNavDirection);
        Destroy(GridNav);
        Destroy(GroundDepthTex);
        Destroy(GroundDepth);
        Destroy(PointLightsTwoD);
        pointLightsTwoD = null;
        Destroy(BloodSplat);
        total = 0;
        
        PointLights = null;
        ActiveGrid = null;
        Destroy(ActiveGrid);
        OrderBuffer = null;
        System.GC.Collect();
    }
    /// <summary>
    /// Gives a target a slot in two rotating counters: SearchGrid picks its layer of the order-path
    /// array, and Team is its index in TargetList. With maxActiveTargetSearches 12, search slots
    /// run 0 to 11 and the 13th target gets 0 again. Once ActiveTargets reaches maxActiveTargets,
    /// slot 0's old target object is destroyed and replaced and the counter becomes 1, so the next
    /// call reuses slot 1.
    /// </summary>
    public static void AddTarget(Target targ)
    {
        targ.SearchGrid = ActiveSearchTarget;
        ActiveSearchTarget++;
        if (ActiveSearchTarget >= maxActiveTargetSearches)
        {
            UnityEngine.Debug.Log("maxes searches reached reseting");
            ActiveSearchTarget = 0;
        }
        if (ActiveTargets >= maxActiveTargets)
        {
            ActiveTargets = 0;
            Destroy(TargetList[ActiveTargets].gameObject);
            TargetList[ActiveTargets] = targ;
            TargetList[ActiveTargets].Team = ActiveTargets;
            ActiveTargets++;
            return;
        }

        // While the list is still growing the target is appended; after a wrap, the target already
        // in that slot has its GameObject destroyed before it is overwritten.
        if (TargetList.Count <= ActiveTargets)
            TargetList.Add(targ);
        else
        {
            Destroy(TargetList[ActiveTargets].gameObject);
        }
        TargetList[ActiveTargets] = targ;
        TargetList[ActiveTargets].Team = ActiveTargets;
        ActiveTargets++;
    }

    Texture2D Fade;
    private int stcnter;
    Color bfade;
    private float fvalue;
    bool started;
    /// <summary>
    /// Draws the black loading overlay and progress label while paths bake. After started is set,
    /// reaching 80% of Army.FarthestArmies lowers the overlay alpha by deltaTime on each call, and
    /// fade turns off when it hits 0.
    /// </summary>
    private void OnGUI()
    {
        if (started)
        {
            if (pathdistancesearched >= Army.FarthestArmies * .8f)
            {
                fvalue -= Time.deltaTime;
                Fade.SetPixel(0, 0, new Color(0, 0, 0, Mathf.Max(0, fvalue)));
                bfade = new Color(1, 0, 0, 0);
                Fade.Apply();
                if (fvalue <= 0) fade = false;
            }
        }
        if (fade)
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Fade);
            // Progress is measured against the 80% mark: with FarthestArmies 500 the mark is 400,
            // so a searched distance of 100 shows 25%; the label disappears at 100%.
            int pct = (int)Mathf.Min(100, Mathf.Max(1, pathdistancesearched) / (Army.FarthestArmies * .8f) * 100);
            if (pct < 100)
            {
                // The skin is shared, so its font size is restored after the label to leave other
                // GUI text unchanged.
                int fs = GUI.skin.label.fontSize;
                GUI.skin.label.fontSize = 24;
                GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2, 500, 50), "Initializing Battle.. " + pct + "%");
                GUI.skin.label.fontSize = fs;
            }
        }


    }
    /// <summary>
    /// Copies inspector settings into the statics and allocates the target list, point lights,
    /// emitter list and order buffer that Start, Create and AddTarget rely on.
    /// </summary>
    void Awake()
    {
        // A 1x1 placeholder that Create replaces with the per-team array.
        GridNav = new RenderTexture(1, 1, 0, RenderTextureFormat.R16);
        GridNav.Create();
        if (FitGridToArmies && ArmyDistance < Size)
        {
            Debug.Log("FITTING GRID TO ARMIES!!!!!!!!!!!!!!!!!!!!!!!!!!");
            transform.position = new Vector3(GridCornerFit.x, 1500, GridCornerFit.z);
            Size = (int)ArmyDistance;
            size = Size;
            // Same origin maths as Create, done here so GetGrid already uses the fitted size.
            total = (Size * Size) - 1;
            gpos = transform.position; gpos.x = Mathf.RoundToInt(gpos.x); gpos.z = Mathf.RoundToInt(gpos.z); transform.position = gpos;
            gpos.x -= (GridWidth * .5f);
            gpos.z += (GridWidth * .5f);
            us = GridWidth;
            gs = Size;
        }
      
        fvalue = 1;
        Fade = new Texture2D(1, 1);
        Fade.SetPixel(0, 0, new Color(0, 0, 0, 1));
        bfade = new Color(1, 0, 0, 0);
        Fade.Apply();
        // The grid sits at height 1500; for an unrotated grid the bake camera ends up 200 higher
        // with a 3000 far plane, so it sees surfaces down to -1300.
        transform.position = new Vector3(transform.position.x, 1500, transform.position.z);
        ThreadManager.SpawnBattleMenuArmies();
        // Either RTS flag turns on the loading fade; with RTS off there are no target or search
        // slots, and the order arrays fall back to one layer.
        if (EnableRts)
        {
            fade = true;
            MaxActiveTargets = 12;
            MaxActiveTargetSearches = 12;
        }
        else if (DisableRts)
        {
            fade = true;
            MaxActiveTargets = 0;
            MaxActiveTargetSearches = 0;
        }
        currentdamage = 0;
        Debug.Log("Grid CALLING AWAKE FUNCTION");
        AcceleratePaths = true;
        SplashDamageSlotCount = 1;
        LiquidEmmitters = new List<LiquidEmmitter>();
        txscroll = 0;
        // Space for 1000 orders of 12 bytes each; bound to AiCompute kernels 0 and 1 and to NavGpu
        // kernels 1 and 5.
        OrderBuffer = new ComputeBuffer(1000, 12 * 1);

        ActiveTargets = 0;
        ActiveSearchTarget = 0;
        maxActiveTargets = MaxActiveTargets;
        maxActiveTargetSearches = MaxActiveTargetSearches;
        size = Size;
        TargetList = new List<Target>();
        enablethreadmanage = true;
        PointLights = new List<PointLightTwoD>();
        Debug.Log("Grid DONE AWAKE FUNCTION");
    }
    int pathdistancesearched;
    /// <summary>
    /// Binds buffers owned by other classes to the kernels, keeps the static NavGpu reference, and
    /// schedules Create for the first Update.
    /// </summary>
    void Start()
    {
        NavGpu.SetBuffer(1, "SplashDamages", ThreadManager.SplashBuff);
        Debug.Log("Grid CALLING START FUNCTION");
        createnow = true;
        navGpu = NavGpu;
        Army.AiCompute.SetBuffer(0, "AllOrders", OrderBuffer);
        Army.AiCompute.SetBuffer(1, "AllOrders", OrderBuffer);
        Debug.Log("Grid DONE START FUNCTION");
    }
    /// <summary>
    /// Allocates every grid texture, bakes ground heights and the no-walk mask from the overhead
    /// camera, and runs kernel 0 once over the whole grid to build AiGpuGrid. The per-team arrays
    /// take their layer count from ThreadManager.Teams.Count at this point.
    /// </summary>
    void Create()
    {
        Debug.Log("Grid CALLING CREATE FUNCTION");
        DynamicGrid = new RenderTexture(Size, Size, 1, RenderTextureFormat.RHalf);
        startpath = true;
        // The terrain's pixel error is set to 1 for the bake and restored from lastpx afterwards.
        if (terr != null) { lastpx = terr.heightmapPixelError; terr.heightmapPixelError = 1; td = terr.terrainData; }
        total = (Size * Size) - 1;
        gpos = transform.position; gpos.x = Mathf.RoundToInt(gpos.x); gpos.z = Mathf.RoundToInt(gpos.z); transform.position = gpos;
        gpos.x -= (GridWidth * .5f);
        gpos.z += (GridWidth * .5f);
        us = GridWidth;
        gs = Size;
        if (BloodSplat != null) { BloodSplat.Release(); }
        // Mips are rebuilt with GenerateMips after each simulation tick, so automatic mip
        // generation is off.
        BloodSplat = new RenderTexture(Size, Size, 0, RenderTextureFormat.RG16);
        BloodSplat.enableRandomWrite = true; BloodSplat.autoGenerateMips = false; BloodSplat.useMipMap = true; BloodSplat.Create();

        if (LiquidVolumes)
        {
            CreateLiquidVolumes();
        }
        bloodSplatread = new RenderTexture(Size, Size, 0, RenderTextureFormat.RG16);
        bloodSplatread.enableRandomWrite = true; bloodSplatread.autoGenerateMips = false; bloodSplatread.useMipMap = true; bloodSplatread.Create();
        PointLightsTwoD = new RenderTexture(Size/2, Size/2, 0, RenderTextureFormat.ARGB32);
        PointLightsTwoD.enableRandomWrite = true; PointLightsTwoD.autoGenerateMips = false; PointLightsTwoD.useMipMap = true; PointLightsTwoD.Create();
        pointLightsTwoD = PointLightsTwoD;

        bloodSplat = BloodSplat;
        // Two R8 damage textures that ClearDamage swaps; damageGrid1 starts as the read side,
        // matching currentdamage 0.
        damageGrid1 = new RenderTexture(Size, Size, 0, RenderTextureFormat.R8);
        damageGrid1.enableRandomWrite = true; damageGrid1.useMipMap = false; damageGrid1.Create();
        damageGrid2 = new RenderTexture(Size, Size, 0, RenderTextureFormat.R8);
        damageGrid2.enableRandomWrite = true; damageGrid2.useMipMap = false; damageGrid2.Create();
        DamageGrid = damageGrid1;
        DamageGridWrite = damageGrid2;
        Army.AiCompute.SetTexture(1, "AreaDamage", damageGrid1);
        Army.AiCompute.SetTexture(0, "AreaDamage", damageGrid1);

        // The direction arrays are 1x1 per layer: GridNavDirection has one layer per team, and
        // NavOrderDirection one per target slot.
        GridNavDirection = new RenderTexture(1, 1, 0, RenderTextureFormat.R8);
        GridNavDirection.dimension = TextureDimension.Tex2DArray;
        GridNavDirection.enableRandomWrite = true;
        GridNavDirection.volumeDepth = ThreadManager.Teams.Count; GridNavDirection.Create();
        NavOrderDirection = new RenderTexture(1, 1, 0, RenderTextureFormat.R8);
        NavOrderDirection.dimension = TextureDimension.Tex2DArray;
        NavOrderDirection.enableRandomWrite = true;
        NavOrderDirection.volumeDepth = Mathf.Max(1, MaxActiveTargets);
        NavOrderDirection.Create();
        gridNavDirection = GridNavDirection;  gridNavDirection.dimension = TextureDimension.Tex2DArray;
        GroundDepth = new RenderTexture(Size, Size, 1, RenderTextureFormat.RGFloat);
        GroundDepthTex = new RenderTexture(Size, Size, 0, RenderTextureFormat.RGFloat);
        GroundDepth.enableRandomWrite = true;
        GroundDepthTex.enableRandomWrite = true;
        NoWalk = new RenderTexture(Size, Size, 1, RenderTextureFormat.R8);
        NoWalk.enableRandomWrite = true;
        NoWalk.Create();
        GroundDepth.wrapMode = TextureWrapMode.Clamp; GroundDepthTex.wrapMode = TextureWrapMode.Clamp;
        // Integer obstacle grid, written by kernel 0 and read by path search, liquids and AI
        // dispatches.
        AiGpuGrid = new RenderTexture(Size, Size, 0, RenderTextureFormat.RInt);
        AiGpuGrid.wrapMode = TextureWrapMode.Clamp;
        AiGpuGrid.enableRandomWrite = true;
        AiGpuGrid.Create();
      
        GridNav = new RenderTexture(Size, Size, 0, RenderTextureFormat.R16);
        GridNav.dimension = TextureDimension.Tex2DArray;
        GridNav.depth = 0;
        GridNav.enableRandomWrite = true;
        GridNav.wrapMode = TextureWrapMode.Clamp;
        GridNav.filterMode = FilterMode.Point;
        GridNav.volumeDepth = ThreadManager.Teams.Count;
        GridNav.Create();
        GridNavOrder = new RenderTexture(Size, Size, 0, RenderTextureFormat.R16);
        GridNavOrder.dimension = TextureDimension.Tex2DArray;
        GridNavOrder.enableRandomWrite = true;
        GridNavOrder.wrapMode = TextureWrapMode.Clamp;
        GridNavOrder.filterMode = FilterMode.Point;
        // The order-path array has one layer per search slot, matching the SearchGrid indices from
        // AddTarget; with RTS off there are none, and the arrays keep the one layer a texture needs.
        GridNavOrder.volumeDepth = Mathf.Max(1, MaxActiveTargetSearches);
        GridNavOrder.Create();
        gridNavOrder = GridNavOrder;

        GroundDepth.useMipMap = true;
        GroundDepth.autoGenerateMips = true; GroundDepth.Create();
        GroundDepthTex.useMipMap = true;
        GroundDepthTex.autoGenerateMips = true; GroundDepthTex.Create();
        // The bake camera stays disabled and is rendered by hand. An orthographic half-size of
        // Size*GridWidth/2 over a Size-wide texture makes one texel one cell. The camera is
        // centred half a grid along the transform's right and forward and looks straight down.
        GameObject camhold = new GameObject("gridcam");
        Cam = camhold.AddComponent<Camera>();
        Cam.clearFlags = CameraClearFlags.SolidColor;
        Cam.enabled = false;
        Cam.orthographic = true;

        Cam.orthographicSize = Size * GridWidth * .5f;
        Cam.transform.position = transform.position + transform.forward * Size * GridWidth * .5f;
        Cam.transform.position += transform.right * Size * GridWidth * .5f;
        Cam.transform.forward = -Vector3.up;
        Cam.transform.position += Vector3.up * 200;
        // Same half-cell shift as gpos when GridWidth is 1.
        Cam.transform.position += new Vector3(-.5f, 0, .5f);
        Cam.farClipPlane = 3000;
        // Texels with no walkable geometry keep this far-negative clear value in the float height
        // texture.
        Cam.backgroundColor = new Color(-99999, -99999, -99999, -99999);
        Cam.targetTexture = GroundDepth;
        shad = Shader.Find("Unlit/GroundHeight");
        Cam.SetReplacementShader(shad, "RenderType");
        RenderTexture.active = GroundDepth;
        Cam.cullingMask = Walkable;
        // LOD bias and terrain pixel error are pushed to full detail for the two renders, then
        // restored.
        float bia = QualitySettings.lodBias;
        QualitySettings.lodBias = 35;
        float mpx = TerrainSettings.MapTerrain.heightmapPixelError;
        TerrainSettings.MapTerrain.heightmapPixelError = 0;
        // TestNoWalk is 0 for the walkable render into GroundDepth and 1 for the NotWalkable
        // render into NoWalk, then set back to 0.
        Shader.SetGlobalFloat("TestNoWalk", 0);
        Cam.Render();
        Cam.cullingMask = NotWalkable;
        Shader.SetGlobalFloat("TestNoWalk", 1);
        Cam.targetTexture = NoWalk; Cam.Render(); Shader.SetGlobalFloat("TestNoWalk", 0);
        TerrainSettings.MapTerrain.heightmapPixelError = mpx;
        QualitySettings.lodBias = bia;
        // The camera is left aimed at DynamicGrid with the NotWalkable culling mask;
        // updateDynamicGrid renders it that way later.
        Cam.targetTexture = DynamicGrid;
        terr.GetComponent<TerrainSettings>().RenderTerrainNorms();
        ActiveGrid = this;
        terr.heightmapPixelError = lastpx;
        // The baked heights move into GroundDepthTex, and GroundDepth then refers to that same
        // texture once the camera texture is destroyed.
        Graphics.CopyTexture(GroundDepth, GroundDepthTex);
        GroundDepth.DiscardContents();
        Destroy(GroundDepth);
        GroundDepth = GroundDepthTex;
        NavGpu.SetVector("StartOffset", Vector2.zero); 
        NavGpu.SetTexture(0, "Grid", AiGpuGrid);
        NavGpu.SetTexture(0, "AreaDamage", DamageGrid);
        NavGpu.SetTexture(1, "AreaDamage", DamageGrid);
        NavGpu.SetTexture(0, "Ground", GroundDepthTex);
        NavGpu.SetTexture(0, "NoWalk", NoWalk);
        NavGpu.SetInt("Res", Size);
        // Builds the whole obstacle grid in one dispatch of 8x8 groups (Size 1000 gives 125 per
        // axis); Update then refreshes it block by block.
        NavGpu.Dispatch(0, Size / 8, Size / 8, 1);
        Debug.Log("DONE CREATE FUNCTION");
    }
    /// <summary>
    /// Outlines the grid in the editor: for Size 1000 and GridWidth 1 the box is 999 units wide,
    /// centred 499 units along x and z from the transform.
    /// </summary>
    void OnDrawGizmos()
    {
        float g = (Size) - 1;
        Vector3 center = transform.position;
        center.x += (Size * .5f - 1) * GridWidth;
        center.z += (Size * .5f - 1) * GridWidth;
        Gizmos.DrawWireCube(center, new Vector3(GridWidth * g, .001f, GridWidth * g));
    }
    /// <summary>
    /// Makes the liquid volume textures, releasing any earlier ones, and publishes the colour.
    /// </summary>
    void CreateLiquidVolumes()
    {
        if (LiquidVolumeTex != null) { LiquidVolumeTex.Release(); }
        // The simulation uses the integer volume; a half-float copy with mips is published to
        // shaders as liquidvolumetex.
        LiquidVolumeTex = new RenderTexture(Size, Size, 0, RenderTextureFormat.RInt);
        LiquidVolumeTex.enableRandomWrite = true;
        LiquidVolumeTex.useMipMap = false;
        LiquidVolumeTex.Create();
        if (LiquidVolumeFloat != null) { LiquidVolumeFloat.Release(); }
        LiquidVolumeFloat = new RenderTexture(Size, Size, 0, RenderTextureFormat.RHalf);
        LiquidVolumeFloat.enableRandomWrite = true; LiquidVolumeFloat.useMipMap = true; LiquidVolumeFloat.autoGenerateMips = false; LiquidVolumeFloat.Create();
        if (LiquidVolumeCurrent != null) { LiquidVolumeCurrent.Release(); }

        LiquidVolumeCurrent = new RenderTexture(Size, Size, 0, RenderTextureFormat.ARGB32);
        LiquidVolumeCurrent.enableRandomWrite = true;
        LiquidVolumeCurrent.useMipMap = false;
        LiquidVolumeCurrent.Create();
        if (LiquidColor != null) { LiquidColor.Release(); }

        LiquidColor = new RenderTexture(Size, Size, 0, RenderTextureFormat.ARGB32);
        LiquidColor.enableRandomWrite = true;
        LiquidColor.useMipMap = false;
        LiquidColor.Create();
        Shader.SetGlobalTexture("liquidcolor", LiquidColor);
    }
    /// <summary>
    /// Maps a world position to a flat cell index, with x choosing the row and z the column. With
    /// GridWidth 1, Size 1000 and an offset from gpos of (3.7, 5.2), the index is 3*1000 + 5 =
    /// 3005. The casts truncate toward zero, and the result is clamped to 0..total, so positions
    /// off the grid land at an end of the index range.
    /// </summary>
    public static int GetGrid(Vector3 pos)
    {
        return (int)Mathf.Max(0, Mathf.Min(total, ((int)((pos.x - gpos.x) / us) * gs) + (int)((pos.z - gpos.z) / us)));
    }
    /// <summary>
    /// Builds the mip chain with LiquidPhysics kernel 4, reading level i and writing level i+1. For
    /// the 500x500 light texture of a 1000 grid, the four passes dispatch 31, 15, 7 and 3 groups
    /// per axis.
    /// </summary>
    public void GenerateLightMips(Texture texture, int MipsLevels)
    {
        int wid = texture.width;
        int hgt = texture.height;
        for (int i = 0; i < MipsLevels; i++)
        {
            wid /= 2;
            hgt /= 2;
            LiquidPhysics.SetTexture(4, "lvl1", texture, i);
            LiquidPhysics.SetTexture(4, "lvl2", texture, i + 1);
            LiquidPhysics.SetFloat("lvl2", i * .5f);
            LiquidPhysics.Dispatch(4, wid / 8, hgt / 8, 1);
        }
    }
    /// <summary>
    /// Runs kernel 3 over the whole 2D light texture each Update, before LateUpdate rebuilds its
    /// mips.
    /// </summary>
    public void ClearLight()
    {
        LiquidPhysics.SetTexture(3, "Light", PointLightsTwoD);
        LiquidPhysics.Dispatch(3, PointLightsTwoD.width / 8, PointLightsTwoD.height / 8, 1);
    }
    /// <summary>
    /// Swaps the damage double buffer. Kernel 8 clears the texture that becomes the write target
    /// for AiCompute kernel 12 and projectile kernel 6, and the other texture becomes DamageGrid,
    /// read by AI kernels 0 and 1. From currentdamage 0 it clears damageGrid2, reads damageGrid1
    /// and sets currentdamage to 1; the next call reverses this. It uses the liquidPhysics static
    /// that Update assigns.
    /// </summary>
    public static void ClearDamage()
    {
        if (currentdamage == 1)
        {
            currentdamage = 0;
            liquidPhysics.SetTexture(8, "DamageArea", damageGrid1);
            liquidPhysics.Dispatch(8, damageGrid1.width / 8, damageGrid1.height / 8, 1);
            Army.AiCompute.SetTexture(1, "AreaDamage", damageGrid2);
            Army.AiCompute.SetTexture(0, "AreaDamage", damageGrid2);
            Army.AiCompute.SetTexture(12, "AreaDamageWrite", damageGrid1);
            ProjectileSettings.ProjectileCompute.SetTexture(6, "DamageArea", damageGrid1);
            DamageGrid = damageGrid2;
            DamageGridWrite = damageGrid1;
        }
        else
        {
            currentdamage++;
            liquidPhysics.SetTexture(8, "DamageArea", damageGrid2);
            liquidPhysics.Dispatch(8, damageGrid2.width / 8, damageGrid2.height / 8, 1);
            Army.AiCompute.SetTexture(1, "AreaDamage", damageGrid1);
            Army.AiCompute.SetTexture(0, "AreaDamage", damageGrid1);
            Army.AiCompute.SetTexture(12, "AreaDamageWrite", damageGrid2);
            ProjectileSettings.ProjectileCompute.SetTexture(6, "DamageArea", damageGrid2);
            DamageGrid = damageGrid1;
            DamageGridWrite = damageGrid2;
        }
    }


    #region listen only after update, data back from gpu
    /// <summary>
    /// Reads back the heights requested by GetGridSection and rebuilds the light mips after
    /// Update's clear. GetData waits for the GPU, and GetNow is not cleared in this class, so after
    /// the first request the readback repeats every frame.
    /// </summary>
    private void LateUpdate()
    {
        stcnter++;
        // Lets OnGUI start fading only after 10 frames.
        if (stcnter > 10) started = true;
        if (GetNow)
        {
            GHeights.GetData(GhReturn);
        }
        if (PointLightsTwoD != null)
        {
            GenerateLightMips(PointLightsTwoD, 4);
        }
    }

    #endregion
    /// <summary>
    /// Each frame, mirrors static and inspector values, steps the liquids on a timer, runs Create
    /// once, and then does the navigation passes.
    /// </summary>
    void Update()
    {

        // Static and instance twins are copied so that static methods see inspector values and the
        // inspector shows the static state.
        debugGridCpuSection = DebugGridCpuSection;
        ghReturn = GhReturn;
        if (DebugGridCpuSection)
        {
            if (GridCpuSection != null)
            {
                gridCpuSection = GridCpuSection;
                for (int i = 0; i < GridCpuSection.Length; i++)
                {
                    Debug.DrawLine(GridCpuSection[i], GridCpuSection[i] + Vector3.up * 100, Color.green);
                }
            }
        }
        targetList = TargetList;
        fcount++;
        liquidPhysics = LiquidPhysics;
        aiLiquidInteract = AiLiquidInteract;
       
        if (UpdateDynamicGrid)
        {
            UpdateDynamicGrid = false;
            updateDynamicGrid();
        }
        if (Input.GetKeyUp(KeyCode.V))
        {
            LiquidVolumes = !LiquidVolumes;
        }
        // Toggling V on at runtime creates the volume textures that Create skipped with volumes off.
        if (LiquidVolumes && LiquidVolumeTex == null)
        {
            Debug.Log("CREATING LIQUID VOLUMES");
            CreateLiquidVolumes();
        }
        // The orders buffer is rebound every frame on AI kernels 0 and 1 and on NavGpu kernel 1.
        Army.AiCompute.SetBuffer(0, "AllOrders", OrderBuffer);
        Army.AiCompute.SetBuffer(1, "AllOrders", OrderBuffer);
        NavGpu.SetBuffer(1, "AllOrders", OrderBuffer);
        if (GridNavOrder != null)
        {
            gridNavOrder = GridNavOrder;
            navOrderDirection = NavOrderDirection;
            maxActiveTargets = MaxActiveTargets;
            maxActiveTargetSearches = MaxActiveTargetSearches;
        }
        startSearch = StartSearch;

        if (sw != null)
        {
            sw = null;
        }
        // One-shot test: kernel 3 runs with read 0 and then read 1 and writes one float to a
        // temporary buffer; GetData waits for that float before the buffer is released.
        if (DebugHalf)
        {
            DebugHalf = false;
            if (hlftest == null)
            {
                hlftest = new RenderTexture(1, 1, 1, RenderTextureFormat.R16);
                hlftest.enableRandomWrite = true;
                hlftest.Create();
            }
            NavGpu.SetFloat("sendfloat", ValueTest);
            NavGpu.SetTexture(3, "TestHalf", hlftest);
            ComputeBuffer half = new ComputeBuffer(1, sizeof(float));
            NavGpu.SetBuffer(3, "gethalf", half);
            NavGpu.SetFloat("read", 0);
            NavGpu.Dispatch(3, 1, 1, 1);
            NavGpu.SetFloat("read", 1);
            NavGpu.Dispatch(3, 1, 1, 1);
            float[] vals = new float[1];
            half.GetData(vals);
            half.Release();
            ValueReturn = vals[0];
        }
        gridNav = GridNav;
        if (PointLightsTwoD != null)
        {
            ClearLight();
        }
        if (EnableLiquidPhysics)
        {

            // pspawn grows every frame but is only compared on simulation ticks.
            pspawn += Time.deltaTime;

            if (BloodSplat != null)
            {
                ltimer += Time.deltaTime;
                // The simulation steps at most once per frame after 0.025 s; the timer resets to
                // 0, so leftover time is dropped.
                if (ltimer >= .025f)
                {
                    LiquidPhysics.SetVector("gpos", gpos);
                    LiquidPhysics.SetInt("Check", Check);
                    ltimer = 0;
                    LiquidPhysics.SetTexture(0, "Result", BloodSplat);
                    LiquidPhysics.SetTexture(0, "Readt", bloodSplatread);
                    LiquidPhysics.SetTexture(0, "Ground", GroundDepthTex);
                    LiquidPhysics.SetFloat("BRes", BloodSplat.width);

                    // Kernel 0 reads the previous step from bloodSplatread and writes BloodSplat;
                    // the width serves for both axes because the texture is square.
                    LiquidPhysics.Dispatch(0, BloodSplat.width / 8, BloodSplat.width / 8, 1);

                    LiquidPhysics.SetInt("Size", Size);
                    if (LiquidVolumes)
                    {
                        LiquidPhysics.SetTexture(5, "DamageArea", DamageGrid);
                        LiquidPhysics.SetTexture(5, "Grid", AiGpuGrid);
                        if (LiquidEmmitters.Count > 0)
                        {
                            // The emitter buffer is rebuilt only when the count changed or
                            // UpdateEmitters was set.
                            if (lastemitcount != LiquidEmmitters.Count || UpdateEmitters)
                            {
                                UpdateEmitters = false;
                                for (int i = 0; i < LiquidEmmitters.Count; i++)
                                {
                                    // Each lake emitter is stamped once by kernel 7 over its area,
                                    // with the corner given relative to gpos. LakeDimmensions
                                    // (100, 60) gives 13 by 8 groups.
                                    if (LiquidEmmitters[i].CreateLake)
                                    {
                                        LiquidPhysics.SetTexture(7, "Ground", GroundDepthTex);
                                        LiquidPhysics.SetTexture(7, "VolumeInt", LiquidVolumeTex);
                                        LiquidPhysics.SetTexture(7, "VolumeColor", LiquidColor);

                                        LiquidPhysics.SetFloat("LakeHeight", LiquidEmmitters[i].transform.position.y);
                                        LiquidPhysics.SetVector("LakeColor", LiquidEmmitters[i].ColorClarity);
                                        Vector3 lakeCorner = LiquidEmmitters[i].transform.position; 
                                        lakeCorner.x -= (LiquidEmmitters[i].LakeDimmensions.x * .5f);
                                        lakeCorner.z -= (LiquidEmmitters[i].LakeDimmensions.y * .5f);
                                        LiquidPhysics.SetVector("LakeCorner", lakeCorner-gpos);
                                        LiquidPhysics.Dispatch(7, (int)(LiquidEmmitters[i].LakeDimmensions.x / 8) + 1, (int)(LiquidEmmitters[i].LakeDimmensions.y / 8) + 1, 1);
                                    }
                                }
                                // Lakes are removed after stamping, walking backwards so RemoveAt
                                // does not shift unvisited entries. lastemitcount then counts only
                                // the remaining emitters, so lakes are not stamped again.
                                for (int i = LiquidEmmitters.Count - 1; i >= 0; i--)
                                {
                                    if (LiquidEmmitters[i].CreateLake)
                                    {
                                        LiquidEmmitters.RemoveAt(i);
                                    }
                                }
                                lastemitcount = LiquidEmmitters.Count;
                                EmitStruct = new List<liquidemmit>();
                                // 13 floats per element match liquidemmit: 4 for color, 3 for
                                // Position, 3 for DrainTransfer, and 1 each for DrainLevel,
                                // EmissionAmount and the 4-byte Radius. A list emptied by lake
                                // removal still gets a one-element buffer.
                                if (emitbuff != null) emitbuff.Dispose();
                                if (LiquidEmmitters != null)
                                {
                                    if (LiquidEmmitters.Count > 0)
                                        emitbuff = new ComputeBuffer(LiquidEmmitters.Count, (sizeof(float) * 13));
                                    else
                                        emitbuff = new ComputeBuffer(1, (sizeof(float) * 13));
                                }
                                else
                                    emitbuff = new ComputeBuffer(1, (sizeof(float) * 13));
                                Debug.Log("CREATED LIQUID EMMITTERS");
                                for (int i = 0; i < LiquidEmmitters.Count; i++)
                                {
                                    liquidemmit lm = new liquidemmit();
                                    lm.Position = LiquidEmmitters[i].transform.position;
                                    // Emitters without a drain keep the zero defaults in the drain
                                    // fields.
                                    if (LiquidEmmitters[i].DrainTransfer != null)
                                    {
                                        lm.DrainTransfer = LiquidEmmitters[i].DrainTransfer.position;
                                        lm.DrainLevel = LiquidEmmitters[i].MinimiumDrainLevel;
                                    }
                                    lm.color = LiquidEmmitters[i].ColorClarity;
                                    lm.EmissionAmount = LiquidEmmitters[i].EmissionPerSecond;
                                    lm.Radius = LiquidEmmitters[i].Radius;
                                    EmitStruct.Add(lm);
                                }
                                emitbuff.SetData(EmitStruct);
                            }
                            LiquidPhysics.SetVector("gpos", gpos);
                            LiquidPhysics.SetBuffer(6, "Emitters", emitbuff);
                            LiquidPhysics.SetTexture(6, "VolumeInt", LiquidVolumeTex);
                            LiquidPhysics.SetTexture(6, "VolumeColor", LiquidColor);
                            LiquidPhysics.SetBuffer(7, "Emitters", emitbuff);
                            LiquidPhysics.SetTexture(7, "VolumeInt", LiquidVolumeTex);
                            LiquidPhysics.SetTexture(7, "VolumeColor", LiquidColor);
                            LiquidPhysics.SetInt("EAmount", LiquidEmmitters.Count);
                            // Kernel 6 covers four emitters per group, so 10 emitters need 3
                            // groups.
                            LiquidPhysics.Dispatch(6, (LiquidEmmitters.Count / 4) + 1, 1, 1);
                        }

                        // Particles are switched on for at most one tick per ParticleSpawnRate
                        // seconds.
                        if (pspawn > ParticleSpawnRate)
                        {
                            LiquidPhysics.SetBool("SpawnParticles", true);
                            pspawn = 0;
                        }
                        else
                        {
                            LiquidPhysics.SetBool("SpawnParticles", false);
                        }
                        LiquidPhysics.SetVector("campos", Camera.main.transform.position);
                        Shader.SetGlobalTexture("liquidvolumetex", LiquidVolumeFloat);
                        Shader.SetGlobalTexture("liquidcurrent", LiquidVolumeCurrent);
                        Shader.SetGlobalTexture("liquidcolor", LiquidColor);
                        txscroll += Time.deltaTime;
                        Shader.SetGlobalFloat("txscroll", txscroll);
                        LiquidPhysics.SetTexture(5, "Result", BloodSplat);
                        LiquidPhysics.SetTexture(5, "VolumeInt", LiquidVolumeTex);
                        LiquidPhysics.SetTexture(5, "VolumeColor", LiquidColor);
                        LiquidPhysics.SetTexture(5, "VolumeFloat", LiquidVolumeFloat);
                        LiquidPhysics.SetTexture(5, "Ground", GroundDepthTex);

                        LiquidPhysics.SetTexture(5, "VolumeCurrent", LiquidVolumeCurrent);

                        LiquidPhysics.SetBuffer(5, "ParticleAdd", SplashParticle.ProjectilesAdd);
                        LiquidPhysics.SetBuffer(5, "KillCounts", Army.KillCounts);
                        LiquidPhysics.SetBuffer(5, "RandomValues", ThreadManager.RandomValBuffer);
                        LiquidPhysics.SetInt("TotalPAddId", SplashParticle.CounterSlot);
                        LiquidPhysics.SetInt("LakeID", ThreadManager.LakeID);
                        LiquidPhysics.SetInt("CurrentFlowingID", ThreadManager.CurrentFlowingID);
                        // Main volume step, kernel 5 over the whole grid; the float volume's mips
                        // are rebuilt after it.
                        LiquidPhysics.Dispatch(5, BloodSplat.width / 8, BloodSplat.width / 8, 1);
                        LiquidVolumeFloat.GenerateMips();
                    }
                    // This step is copied into the texture that kernel 0 reads on the next tick,
                    // then both mip chains are rebuilt.
                    Graphics.CopyTexture(BloodSplat, bloodSplatread);
                    BloodSplat.GenerateMips();
                    bloodSplatread.GenerateMips();
                    Check++;
                    if (Check > 0) Check = 0;
                }
            }
        }

        // Create must run before the navigation block below, which reads AiGpuGrid's width.
        if (createnow)
        {
            cwait++;
            if (cwait > 0)
            {
                createnow = false;
                Create();
            }
        }

            // Navigation runs unless PauseNav is set, and only once the army and AI buffers exist.
            if (!PauseNav)
            {
                int wid = AiGpuGrid.width;

                NavGpu.SetInt("Res", Size);
                gcount++;

                if (Army.AllArmies != null)
                {
                    if (Army.AllAi != null)
                    {

                    // When the team count changes, the per-team distance and direction arrays are
                    // recreated with one layer per team, and kernel 2 runs over every layer of
                    // GridNav and GridNavOrder. The bindings below are made every frame, so they
                    // pick up the new textures.
                    if (GridNav.volumeDepth != ThreadManager.Teams.Count)
                    {
                        if (GridNav != null)
                        {

                            GridNav.Release();
                        }
                        GridNav = new RenderTexture(Size, Size, ThreadManager.Teams.Count, RenderTextureFormat.R16);
                       
                        GridNav.depth = 0;
                        GridNav.dimension = TextureDimension.Tex2DArray;
                        GridNav.wrapMode = TextureWrapMode.Clamp;
                        GridNav.filterMode = FilterMode.Point;
                        GridNav.volumeDepth = ThreadManager.Teams.Count;
                        GridNav.enableRandomWrite = true;
                        GridNav.Create();
                        if (GridNavDirection != null)
                        {
                            GridNavDirection.Release();
                        }

                        GridNavDirection = new RenderTexture(1, 1, ThreadManager.Teams.Count, RenderTextureFormat.R8);
                        GridNavDirection.dimension = TextureDimension.Tex2DArray;
                        GridNavDirection.filterMode = FilterMode.Point;
                        GridNavDirection.volumeDepth = ThreadManager.Teams.Count;
                        Debug.Log("team count HEHEHEHEHHEEHHEHEHEHEHEHHEHEHEHEHHEHE " + ThreadManager.Teams.Count);
                        GridNavDirection.enableRandomWrite = true;
                        GridNavDirection.Create();
                        NavGpu.SetTexture(2, "NavTex", GridNav);
                        NavGpu.Dispatch(2, Size / 8, Size / 8, ThreadManager.Teams.Count);
                        NavGpu.SetTexture(2, "NavTex", GridNavOrder);
                        NavGpu.Dispatch(2, Size / 8, Size / 8, GridNavOrder.volumeDepth);
                        Debug.Log("Nav grid creation complete");
                    }
                    NavGpu.SetInt("Res", Size);


                    Shader.SetGlobalTexture("bloodsplatbg", BloodSplat);
                    Shader.SetGlobalTexture("bloodtilebg", BloodTile);
                    Shader.SetGlobalTexture("navdebug", GridNavDirection);
                    Shader.SetGlobalTexture("navdebugdist", GridNav);
                    Shader.SetGlobalVector("gpos", gpos);
                    // gsize is published as AiGpuGrid's width in texels.
                    Shader.SetGlobalFloat("gsize", wid);
                    NavGpu.SetBuffer(1, "army", Army.AllArmies);
                    NavGpu.SetBuffer(1, "ai", Army.AllAi);
                    NavGpu.SetTexture(1, "Grid", AiGpuGrid);
                    NavGpu.SetTexture(1, "AreaDamage", DamageGrid);
                    NavGpu.SetBuffer(1, "SplashDamages", ThreadManager.SplashBuff);
                    NavGpu.SetTexture(1, "Ground", GroundDepthTex);
                    NavGpu.SetTexture(1, "NavTex", GridNav);
                    NavGpu.SetTexture(4, "NavTex", GridNav);
                    NavGpu.SetTexture(1, "NavDirection", GridNavDirection);
                    NavGpu.SetInt("TeamCount", ThreadManager.Teams.Count);
                    NavGpu.SetInt("startingteam", 0);
                    NavGpu.SetVector("ExcludeY", new Vector4(0, 0));
                    NavGpu.SetVector("ExcludeY", new Vector4(0, 0));
                    navGpu.SetBool("OneSearch", false);
                    Shader.SetGlobalTexture("Ground", GroundDepthTex);
                   
                        // The first 10 frames only stamp timebaked; search passes start on the
                        // 11th.
                        stcnt++;
                    if (stcnt < 10) timebaked = Time.realtimeSinceStartup;
                        if (stcnt > 10)
                        {
                            int to = 1;

                            if (stcnt > 1 && AcceleratePaths)
                            {
                                if(DisableNavigationInitialize)
                            {
                                pathdistancesearched = 999999;
                            }
                                // Accelerated mode runs 50 search passes per frame until 80% of
                                // FarthestArmies is reached (5 on the frame that gets there), or
                                // for at most 2000 frames, then switches back to one pass per frame.
                                to = 5;
                                // With FarthestArmies 500 the mark is 400, reached after about 8
                                // frames of 50 passes; the bake time is logged once another 51
                                // steps would reach it.
                                if(pathdistancesearched < Army.FarthestArmies * .8f)
                                {
                                    to = 50;
                                    if (pathdistancesearched + (to+1) >= Army.FarthestArmies * .8f)
                                    {
                                        timebaked = Time.realtimeSinceStartup - timebaked;
                                        Debug.Log("Bake done. Time: " + timebaked + " Bake distance: " + pathdistancesearched);
                                    }
                                }
                                else
                                accounter = 9999;
                                // Past the 80% mark accounter was set to 9999, so this increment
                                // exceeds 2000 and accelerated mode ends on that frame.
                                accounter++;
                                if(accounter > 2000)
                                {
                                    AcceleratePaths = false;
                                    accounter = 0;
                                }
                            }
                            // Each pass advances pathdistancesearched by one. Below
                            // FarthestArmies, kernel 1 runs for every team; after that it runs for
                            // one team per pass in turn, with an extra step each time the team
                            // index wraps. Groups are 16x16, so a 1000 grid gives 62 per axis.
                            for (int pass = 0; pass < to; pass++)
                            {
                                pathdistancesearched++;
                                if (pathdistancesearched < Army.FarthestArmies)
                                {
                                    for (int k = 0; k < 1; k++)
                                    {
                                        for (int i = 0; i < ThreadManager.Teams.Count; i++)
                                        {
                                            NavGpu.SetInt("startingteam", i);
                                            NavGpu.Dispatch(1, wid / 16, wid / 16, 1);
                                        }
                                    }
                                }
                                else
                                {
                                    NavGpu.SetInt("startingteam", currentteam);
                                    NavGpu.Dispatch(1, wid / 16, wid / 16, 1);
                                    if (ThreadManager.Teams != null)
                                    {
                                        if (currentteam < ThreadManager.Teams.Count - 1)
                                        {
                                            currentteam++;
                                        }
                                        else
                                        {
                                            currentteam = 0;
                                            pathdistancesearched++;
                                        }
                                    }
                                }

                                // Refreshes one obstacle block: upseg is 50 for Size 1000 at speed
                                // 0.05, giving 7 groups per axis. The corner then moves 50 along
                                // x; at the end of a row it goes back to x 0 and 50 along y, and
                                // it returns to the origin after 20 by 20 blocks.
                                int upseg = Mathf.RoundToInt(Size * GridObstacleUpdateSpeed);
                                NavGpu.SetVector("StartOffset", CurrentUpdate);
                                   NavGpu.SetTexture(0, "Grid", AiGpuGrid);
                                NavGpu.SetTexture(0, "AreaDamage", DamageGrid);
                                NavGpu.SetTexture(0, "Ground", GroundDepthTex);
                                NavGpu.SetInt("Res", Size);
                                NavGpu.Dispatch(0 ,Mathf.CeilToInt(upseg / 8f), Mathf.CeilToInt(upseg / 8f), 1);

                                if (CurrentUpdate.x >= Size - upseg) {
                                    if (CurrentUpdate.y >= Size - upseg) {
                                        CurrentUpdate = Vector2.zero;
                                    }else
                                    {
                                        CurrentUpdate.x = 0;
                                        CurrentUpdate.y += upseg;
                                    }
                                }else
                                {
                                    CurrentUpdate.x += upseg;
                                }
                                int curiter = 0;
                                int journeyfound = 0;
                                int updatecount = 1;
                                // Active targets that hold a search slot set how many FullSearch
                                // calls this pass makes: 1 below 8, 2 from 8, and 3 from 16.
                                if (TargetList.Count > 0)
                                {
                                for (int i = 0; i < TargetList.Count; i++)
                                {
                                    if (TargetList[i].SearchGrid >= 0 && TargetList[i].Active)
                                    {
                                        journeyfound++;
                                    }
                                }
                                if (journeyfound >= 8) updatecount = 2;
                                if (journeyfound >= 16) updatecount = 3;

                                if (TargetList.Count > 0)
                                {
                                    bool fnd = false;
                                    // Takes turns starting at curtarg, for at most one lap of the
                                    // list, stopping after updatecount searches; curtarg keeps its
                                    // place for the next pass.
                                    for (int i = 0; i < TargetList.Count; i++)
                                    {
                                        if (TargetList[curtarg].SearchGrid >= 0 && TargetList[curtarg].Active)
                                        {
                                            FullSearch(TargetList[curtarg].transform.position, TargetList[curtarg].Team, TargetList[curtarg].RangeSearchAmount, true, TargetList[curtarg].FormationLength, TargetList[curtarg].SearchGrid, TargetList[curtarg].LastPosition, TargetList[curtarg].TargetsTeam, TargetList[curtarg].AvoidEnemies);
                                        curiter++;
                                            if(curiter >= updatecount) { fnd = true; }
                                        }
                                        curtarg++;
                                        if (curtarg >= TargetList.Count) curtarg = 0;

                                        if (fnd) break;
                                    }
                                }
                               
                                }
                                // On the first pass after Create, kernel 1 is dispatched 100 times
                                // with one z group per team.
                                if (startpath)
                                {
                                    startpath = false;
                                    NavGpu.SetInt("startingteam", 0);
                                    for (int i = 0; i < 100; i++)
                                        NavGpu.Dispatch(1, wid / 16, wid / 16, ThreadManager.Teams.Count);
                                }

                            }
                        }
                    }
                }
            }
        

    }
    static int fcount;
    /// <summary>
    /// Runs a bounded order search around a target: kernel 4 with the formation frame, then kernel
    /// 1 over a Distance-wide square centred on the target. With OrderGrid set it writes the order
    /// arrays. At the end it restores the GridNav bindings and flags, because later passes in
    /// Update dispatch kernel 1 without rebinding.
    /// </summary>
    public static void FullSearch(Vector3 TargPos, int Team, int Distance, bool OrderGrid, int FormationLength, int SearchGrid, Vector3 TargFrom, int TeamOrder, bool AvoidEnemies)
    {
        navGpu.SetBool("HeavyEnemyAvoid", AvoidEnemies);
        navGpu.SetBuffer(5, "KillCounts", Army.KillCounts);
        // Formation frame on the ground plane: right is forward turned a quarter turn, so forward
        // (0,0,1) gives right (1,0,0).
        Vector3 forward = TargPos - TargFrom;
        navGpu.SetVector("FormationForward", forward.normalized);
        navGpu.SetVector("FormationRight", new Vector3(forward.z, 0, -forward.x).normalized);
        navGpu.SetVector("targ", TargPos);
        navGpu.SetInt("GridSearch", SearchGrid);
        navGpu.SetInt("formation", FormationLength);

        navGpu.SetInt("tteam", SearchGrid);

        navGpu.SetTexture(4, "Grid", AiGpuGrid);
        navGpu.SetBuffer(4, "army", Army.AllArmies);
        navGpu.SetBuffer(4, "ai", Army.AllAi);
        navGpu.SetTexture(4, "Ground", GroundDepthTex);
        navGpu.SetInt("TargTeam", FormationLength);
        navGpu.SetInt("MyTeam", TeamOrder);
        if (OrderGrid)
        {
            navGpu.SetTexture(1, "NavTex", GridNavOrder);
            navGpu.SetTexture(4, "NavTex", GridNavOrder);
            navGpu.SetTexture(1, "NavDirection", NavOrderDirection);
        }
        else
        {
            navGpu.SetTexture(1, "NavTex", GridNav);
            navGpu.SetTexture(4, "NavTex", GridNav);
            navGpu.SetTexture(1, "NavDirection", GridNavDirection);

        }

        navGpu.SetInt("startingteam", Team);
        // 1 + FormationLength/16 groups, so a formation length of 40 gives 3.
        navGpu.Dispatch(4, 1 + (FormationLength) / 16, 1, 1);
        Vector2 tg = new Vector2(TargPos.x, TargPos.z) - new Vector2(gpos.x , gpos.z);
        int x = (int)tg.x;
        int y = (int)tg.y;

        // A target 300, 420 cells from gpos with Distance 128 starts the square at (236, 356) and
        // dispatches 8 by 8 groups; near the low edges the start clamps at 0.
        x = Mathf.Max(0, x - (int)((Distance * .5f)));
        y = Mathf.Max(0, y - (int)((Distance * .5f)));

        navGpu.SetInt("xstart", x); navGpu.SetInt("ystart", y);
        navGpu.SetBool("OneSearch", false);
        navGpu.SetBool("IgnoreEnemy", true);
        navGpu.Dispatch(1, Distance / 16, Distance / 16, 1);

          navGpu.SetInt("xstart", 0); navGpu.SetInt("ystart", 0);




        navGpu.SetTexture(1, "NavTex", GridNav);
            navGpu.SetTexture(4, "NavTex", GridNav);
            navGpu.SetTexture(1, "NavDirection", GridNavDirection);

        navGpu.SetBool("IgnoreEnemy", false);
        navGpu.SetBool("HeavyEnemyAvoid", false);
    }
    /// <summary>
    /// Runs a target search that grows outward. Kernel 5 runs first with the orders buffer and
    /// attack state, then kernel 2 covers the grid when StartIteration is 0, then EndIteration
    /// dispatches of kernel 1 cover ring by ring groups. Like FullSearch, it restores the GridNav
    /// bindings and flags at the end.
    /// </summary>
    public static void TargetSearch(Vector3 TargPos, int Target, int Distance, bool OrderGrid, int FormationLength, int StartIteration, int EndIteration, int SearchGrid, Vector3 TargFrom, int TeamOrder, bool AvoidEnemies){
        navGpu.SetBuffer(5, "KillCounts", Army.KillCounts);
        navGpu.SetBool("HeavyEnemyAvoid", AvoidEnemies);
        Vector3 forward = TargPos - TargFrom;
        navGpu.SetVector("FormationForward", forward.normalized);
        navGpu.SetVector("FormationRight", new Vector3(forward.z,0,-forward.x).normalized);
        navGpu.SetInt("GridSearch", SearchGrid);
        navGpu.SetInt("formation", FormationLength);
        navGpu.SetTexture(4, "Grid", AiGpuGrid);
        navGpu.SetTexture(4, "Ground", GroundDepthTex);
        navGpu.SetBuffer(4, "army", Army.AllArmies);
        navGpu.SetBuffer(4, "ai", Army.AllAi);
        navGpu.SetInt("TargTeam", FormationLength);
        navGpu.SetInt("MyTeam", TeamOrder);
        navGpu.SetVector("targ", TargPos);
        navGpu.SetBuffer(5, "army", Army.AllArmies);
        navGpu.SetBuffer(5, "ai", Army.AllAi);
        navGpu.SetTexture(5, "Grid", AiGpuGrid);
        navGpu.SetTexture(5, "Ground", GroundDepthTex);
        navGpu.SetBuffer(5, "AllOrders", OrderBuffer);
        navGpu.SetInt("startingteam", Target);
        navGpu.SetInt("tteam", SearchGrid);
        navGpu.SetInt("AttackStateIndex", Army.AttackStateIndex);
        navGpu.SetInt("PrimaryOrder", FlyCam.primaryOrder);
        // Kernel 5 runs once per search, using the order buffer, the attack state index and the
        // primary order.
        navGpu.Dispatch(5, 1, 1, 1);

        int wid = AiGpuGrid.width;

        Vector2 tg = new Vector2(TargPos.x, TargPos.z) - new Vector2(gpos.x, gpos.z);
        Vector2 xCornernegs = new Vector2(tg.x, tg.x);
        Vector2 yCornernegs = new Vector2(tg.y, tg.y);
        int x = (int)tg.x;
        int y = (int)tg.y;
        navGpu.SetBool("OneSearch", true);
        navGpu.SetBool("IgnoreEnemy", true);
        int ring = 0;

        navGpu.SetFloat("GS", wid);
        navGpu.SetVector("GridPos", gpos);


        if (OrderGrid)
        {
            navGpu.SetTexture(1, "NavTex", GridNavOrder);
            navGpu.SetTexture(2, "NavTex", GridNavOrder);
            navGpu.SetTexture(4, "NavTex", GridNavOrder);
            navGpu.SetTexture(1, "NavDirection", NavOrderDirection);
        }
        else {
            navGpu.SetTexture(1, "NavTex", GridNav);
            navGpu.SetTexture(2, "NavTex", GridNav);
            navGpu.SetTexture(4, "NavTex", GridNav);
            navGpu.SetTexture(1, "NavDirection", GridNavDirection); }
        ring = 1;
        navGpu.SetInt("xstart", Mathf.Max(0, x - Distance / 32));
        navGpu.SetInt("ystart", Mathf.Max(0, y - Distance / 32));
        navGpu.SetInt("xstart", 0);
        navGpu.SetInt("ystart", 0);
        sw = new Stopwatch();
        sw.Start();
        navGpu.SetInt("startingteam", Target);
        navGpu.SetInt("steam", SearchGrid);
        // Only a fresh search, with StartIteration 0, runs kernel 2 over the whole grid.
        if (StartIteration == 0)
        navGpu.Dispatch(2, AiGpuGrid.width / 8, AiGpuGrid.width / 8, 1);
        x = Mathf.Max(0, x - 8);
        y = Mathf.Max(0, y - 8);
        int ringcount = 0;
        navGpu.SetVector("targ", TargPos);
        navGpu.Dispatch(4, 1 + (FormationLength) / 16, 1, 1);
        navGpu.SetVector("ExcludeX", xCornernegs);
        navGpu.SetVector("ExcludeY", yCornernegs);
        int loopsuntilstep = 32;
        int loopcounter = 0;
        int gridcounter = 0;
        // When resuming, StartIteration 40 adds 40/16 = 2 rings (integer division happens before
        // rounding) and moves the origin back 40/32 = 1. Only the ring line is under the if; the x
        // and y shifts subtract nothing when StartIteration is 0.
        if (StartIteration > 0) ring = ring + (int)(Mathf.Round(StartIteration / 16)); x = Mathf.Max(0, x - StartIteration / 32); y = Mathf.Max(0, y - StartIteration / 32);
        // On every 17th iteration, kernel 4 runs again. While ring is below Distance/16, the
        // window also grows by one group per axis and its origin moves back 8 cells. The exclusion
        // corners widen by 8 on each side once more than 32 iterations have passed since they last
        // widened, checked only on those steps.
        for (int i = 0; i < EndIteration; i++)
        {
            ringcount++;
            loopcounter++;
            if (ringcount > 16)
            {
                navGpu.SetVector("targ", TargPos);
                navGpu.Dispatch(4, 1 + (FormationLength) / 16, 1, 1);
                if (ring < Distance / 16f)
                {
                    ring++;
                    x = Mathf.Max(0, x - 8);
                    y = Mathf.Max(0, y - 8);
                    ringcount = 0;
                    navGpu.SetInt("xstart", x);
                    navGpu.SetInt("ystart", y);
                }

                navGpu.SetVector("ExcludeX", xCornernegs);
                navGpu.SetVector("ExcludeY", yCornernegs);
                if (loopcounter > loopsuntilstep)
                {
                    loopcounter = 0;
                    int step = 8;
                    xCornernegs.x -= step;
                    xCornernegs.y += step;
                    yCornernegs.x -= step;
                    yCornernegs.y += step;
                    gridcounter += step;

                }
            }

            navGpu.Dispatch(1, ring, ring, 1);
        }

        navGpu.SetInt("xstart", 0);
        navGpu.SetInt("ystart", 0);

        // Restores the per-team bindings and clears the search flags for the passes that follow.
        navGpu.SetTexture(1, "NavTex", GridNav);
        navGpu.SetTexture(4, "NavTex", GridNav);
        navGpu.SetTexture(1, "NavDirection", GridNavDirection);
        navGpu.SetBool("OneSearch", false);
        navGpu.SetBool("IgnoreEnemy", false);
        navGpu.SetInt("steam", 0);
        
        tm = 0;
        navGpu.SetBool("HeavyEnemyAvoid", false);
    }
    public static void AddNavLayer()
    {
        

    }
  
    /// <summary>
    /// Re-renders the bake camera, still aimed at DynamicGrid with the NotWalkable mask from
    /// Create, and runs kernel 6 with that render as DynGround and GroundDepthTex as Ground. Cam is
    /// made in Create, so Create must have run first.
    /// </summary>
    public void updateDynamicGrid()
    {
        Cam.Render();
        navGpu.SetTexture(6, "DynGround", Cam.targetTexture);
        navGpu.SetTexture(6, "Ground", GroundDepthTex);
        navGpu.Dispatch(6, GroundDepthTex.width/8, GroundDepthTex.width/8, 1);
    }

    public bool DebugGridCpuSection;
    public static bool debugGridCpuSection;
    /// <summary>
    /// Read once in Awake: EnableRts gives 12 target and search slots, DisableRts gives none.
    /// </summary>
    public static bool EnableRts;
    public static bool DisableRts;
    /// <summary>
    /// Readback buffer for GetGridSection; while GetNow is set, LateUpdate copies it into GhReturn.
    /// </summary>
    static ComputeBuffer GHeights;
    public static bool GetNow;
    public bool DebugHalf;
    public float ValueTest;
    public float ValueReturn;
    RenderTexture hlftest;

    public static float[] GhReturn;
    public float[] ghReturn;

    
    public Vector3[] gridCpuSection;
    public static Vector3[] GridCpuSection;
    public List<liquidemmit> EmitStruct;
    /// <summary>
    /// Requests the ground heights of a Res by Res block whose corner is a world position rounded
    /// to whole units. Kernel 7 writes them to GHeights, and they reach GhReturn only in
    /// LateUpdate, so GhReturn still holds the last readback when this returns.
    /// </summary>
    public static void GetGridSection(int Res, Vector2 CornerPosition)
    {
        CornerPosition.x = Mathf.RoundToInt(CornerPosition.x);
        CornerPosition.y = Mathf.RoundToInt(CornerPosition.y);
        // Corner relative to gpos; the Vector2's y is world z.
        Vector2 CornerPosOffset = CornerPosition;
        CornerPosOffset.x -= gpos.x;
        CornerPosOffset.y -= gpos.z;
        navGpu.SetTexture(7, "Ground", GroundDepthTex);

        
        // The readback buffer is replaced on every call, so Res may change between calls; the
        // returned heights are kept while Res stays the same.
        // Dispatching a single group means Res must fit within one thread group.
        if(GHeights != null)
        {
            GHeights.Dispose();
        }
        if (GhReturn == null)
        {
            GhReturn = new float[Res * Res];
            GHeights = new ComputeBuffer(Res * Res, sizeof(float));
        }
        else
        {
            if (GhReturn.Length != Res * Res) GhReturn = new float[Res * Res];
            GHeights = new ComputeBuffer(Res * Res, sizeof(float));
        }
        navGpu.SetBuffer(7, "GridGrab", GHeights);
        navGpu.SetVector("cornr", CornerPosOffset);
        navGpu.SetInt("GrabRes", Res);
        navGpu.Dispatch(7, 1, 1, 1);
        
        // Debug points take their heights from GhReturn as it stands, which is the last readback
        // rather than this request; a newly allocated array is all zeros.
        if (debugGridCpuSection)
        {
            GridCpuSection = new Vector3[Res * Res];
            Vector2 offsetter = CornerPosition;
            int xind = 0;
            int gp = 0;

            for (int i = 0; i < GridCpuSection.Length; i++)
            {
                GridCpuSection[i] = new Vector3();
                if (xind >= Res) { offsetter.x = CornerPosition.x; offsetter.y += 1; xind = 0; }
                else
                {
                    offsetter.x += 1;
                }
                GridCpuSection[i].x = offsetter.x;
                GridCpuSection[i].z = offsetter.y;
                GridCpuSection[i].y = GhReturn[gp];
                gp++;
              
                    xind++;
            }
        }
        GetNow = true;
    }
    /// <summary>
    /// Per-emitter record copied into the emitter buffer; its field order and sizes give the
    /// 13-float stride used in Update, so the two must change together.
    /// </summary>
    [System.Serializable]
    public struct liquidemmit
    {
        public Color color;
        public Vector3 Position;
        public Vector3 DrainTransfer;
        public float DrainLevel;
        public float EmissionAmount;
        public int Radius;
    }
}
