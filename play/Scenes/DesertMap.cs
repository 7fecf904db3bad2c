/*
 * Builds one battle scene from a terrain size and a corner, so Scenes can register the same code
 * for both maps. Build runs its steps in a fixed order: first the ThreadManager and its audio
 * sources, then the terrain, then the NavGrid that is handed that terrain. After those come the
 * camera with its order UI, the lights, the water, the liquid emitter and the selection renderer,
 * and last the fallback armies and Player.Build. The private helpers make FlyCam the target of
 * every order button, team button and hover trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Play
{
    // DesertMap: the battle. THREADMANAGE (sounds, music, god powers), the grid on a square terrain
    // (1000 m from the origin; DunesMap builds it 2000 m from its corner), the main camera with its
    // order UI, night lighting, water, a liquid emitter and the selection buffer. Armies come from
    // the menu; opened without it, two armies of its own.
    public static class DesertMap
    {
        /// <summary>
        /// size is the terrain's side in metres and also the NavGrid's Size. corner places both the
        /// terrain and the grid, so the grid lines up with the terrain. Every other position below
        /// is in world space and does not move with corner.
        /// </summary>
        public static void Build(float size, Vector3 corner)
        {
            GameObject manage = Scenes.Object("THREADMANAGE");
            ThreadManager tm = manage.AddComponent<ThreadManager>();
            tm.SoundLibraryRef = BattleAssets.SoundLibrary;
            // The pooled sources get their clips when they play.
            tm.srcetest = Scenes.Object("Voice", manage.transform).AddComponent<AudioSource>();
            tm.CrowdSource = BattleAssets.Source("Crowd", manage.transform, 20);
            tm.CrowdSmallSource = BattleAssets.Source("CrowdSmall", manage.transform, 20);
            tm.GunfightSource = BattleAssets.Source("Gunfight", manage.transform, 20);
            tm.SwordfightSource = BattleAssets.Source("Swordfight", manage.transform, 20);
            // The water loops start when the counters ask for them.
            tm.Lake = Scenes.Object("Lake", manage.transform).AddComponent<AudioSource>();
            tm.Lake.playOnAwake = false;
            tm.RiverSounds = new AudioSource[4];
            for (int i = 0; i < 4; i++)
            {
                tm.RiverSounds[i] = Scenes.Object("River" + (i + 1), manage.transform).AddComponent<AudioSource>();
                tm.RiverSounds[i].playOnAwake = false;
            }
            tm.AfterBattleSong = Art.Sound("Victory", 60);
            tm.Default = new AudioMixerGroup("Default");
            tm.SEMIdistantsound = new AudioMixerGroup("SemiDistant");
            tm.distantsound = new AudioMixerGroup("Distant");

            TerrainData data = new TerrainData();
            // The 65 samples give 64 steps per side. A step is 15.625 m at size 1000 and 31.25 m
            // at size 2000. Height values from 0 to 1 scale to 0 to 100 m.
            data.heightmapResolution = 65;
            data.size = new Vector3(size, 100, size);
            // Flat where the armies stand, a dune along the north edge.
            float[,] heights = new float[65, 65];
            // Rows 0 to 55 keep the array's default of 0. Rows 56 to 64 rise by 0.05 each, so row
            // 64 is 0.4, which is 40 m. The first index is the z row, so on a 1000 m map the ramp
            // starts 875 m from the corner.
            for (int z = 56; z < 65; z++)
            {
                for (int x = 0; x < 65; x++)
                {
                    heights[z, x] = (z - 56) * 0.05f;
                }
            }
            data.SetHeights(0, 0, heights);
            GameObject terrain = Terrain.CreateTerrainGameObject(data);
            // CreateTerrainGameObject puts the terrain at the origin, so this moves it to corner,
            // for example (-500, 0, -500) for the dunes map.
            terrain.transform.position = corner;
            terrain.AddComponent<TerrainSettings>();

            GameObject grid = Scenes.Object("NavGrid");
            grid.transform.position = corner;
            NavGrid nav = grid.AddComponent<NavGrid>();
            nav.Size = (int)size;
            nav.NavGpu = BattleAssets.NavGpu;
            nav.LiquidPhysics = BattleAssets.LiquidPhysics;
            nav.terr = terrain.GetComponent<Terrain>();
            nav.BloodTile = Art.Texture(4, 4, Color.red);
            nav.EnableLiquidPhysics = true;
            nav.LiquidVolumes = true;
            nav.Walkable = 1;
            nav.NotWalkable = 1 << 9;
            nav.SplashParticle = Scenes.Object("SplashParticle").AddComponent<ProjectileSettings>();
            nav.SplashParticle.ProjectileShader = Prefabs.ProjectileCompute;

            Camera(tm);

            GameObject sun = Scenes.Object("Sun");
            // BGUEBSLight, added below, sends this transform's forward vector to the shaders as
            // SunDirection every frame, so this rotation sets the light direction.
            sun.transform.rotation = Quaternion.Euler(50, 30, 0);
            sun.AddComponent<Light>();
            GameObject lighting = Scenes.Object("Lighting");
            TimeOfDayUEBStwo day = lighting.AddComponent<TimeOfDayUEBStwo>();
            day.SetToNight = true;
            day.NightMat = Art.Material("Skybox/Night");
            day.Sun = sun.AddComponent<BGUEBSLight>();
            day.Lighting = lighting.AddComponent<UEBSTwoLighting>();
            day.SunCol = new Color(0.3f, 0.3f, 0.5f, 1);
            day.SkyTop = new Color(0.02f, 0.02f, 0.1f, 1);
            day.SkyHorz = new Color(0.1f, 0.1f, 0.25f, 1);
            day.Ground = new Color(0.15f, 0.12f, 0.1f, 1);

            GameObject water = Scenes.Object("Water");
            water.AddComponent<MeshFilter>().sharedMesh = Art.Quad("WaterQuad");
            water.AddComponent<MeshRenderer>();
            water.AddComponent<WaterVol>();

            GameObject emitter = GameObject.CreatePrimitive(PrimitiveType.Cube);
            emitter.name = "LiquidEmmitter";
            // The cube stays at this world point on either map, and the scale gives it a 40 by 40
            // m footprint.
            emitter.transform.position = new Vector3(300, 0, 500);
            emitter.transform.localScale = new Vector3(40, 1, 40);
            LiquidEmmitter liquid = emitter.AddComponent<LiquidEmmitter>();
            liquid.Dynamic = true;
            liquid.Radius = 4;
            liquid.EmissionPerSecond = 5;
            liquid.ColorClarity = new Color(0.2f, 0.4f, 0.6f, 0.5f);

            Scenes.Object("Selectionrender").AddComponent<Selectionrender>();

            // This runs only when the menu left ArmiesToSpawn null. The two armies stand 200 m
            // apart on x = 500. Yaw 0 faces +z and yaw 180 faces -z, so they face each other. Both
            // points lie inside the 0 to 1000 and -500 to 1500 terrain spans.
            if (BattleMenu.ArmiesToSpawn == null)
            {
                Army("Swordsmen", Prefabs.Armies[0], 0, new Vector3(500, 0, 400), 0);
                Army("Archers", Prefabs.Armies[1], 1, new Vector3(500, 0, 600), 180);
            }
            // This runs last, after the armies exist, whether they came from the menu or were
            // spawned above.
            Player.Build();
        }

        // The camera with FlyCam, ThirdPersoncam and the order UI: the order buttons and texts in
        // OrderMenu, the team arrows in TeamOrderMenu, both under OrderUI.
        static void Camera(ThreadManager tm)
        {
            GameObject cam = Scenes.Object("MainCamera");
            // The MainCamera tag is what Camera.main looks up.
            cam.tag = "MainCamera";
            // The camera sits 30 m up and 150 m behind the Swordsmen at z = 400. With no rotation
            // it looks along +z toward both armies.
            cam.transform.position = new Vector3(500, 30, 250);
            cam.AddComponent<Camera>();
            FlyCam fly = cam.AddComponent<FlyCam>();
            cam.AddComponent<ThirdPersoncam>();

            GameObject canvas = Scenes.Object("BattleUI");
            canvas.AddComponent<Canvas>();
            Transform ui = Scenes.Object("OrderUI", canvas.transform).transform;
            fly.OrderMenu = Scenes.Object("OrderMenu", ui).transform;
            fly.TeamOrderMenu = Scenes.Object("TeamOrderMenu", ui).transform;
            EventTrigger hover = ui.gameObject.AddComponent<EventTrigger>();
            // The trigger list starts empty, so the entries added here sit at indices 0 and 1, and
            // the callbacks below attach to the matching ones.
            hover.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter });
            hover.triggers[0].callback.AddPersistentListener(fly, "MouseInPanel");
            hover.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerExit });
            hover.triggers[1].callback.AddPersistentListener(fly, "MouseOutPanel");
            fly.RtsButtons.HoldGround = Order("HoldGround", fly, "HoldGround");
            fly.RtsButtons.Defend = Order("Defend", fly, "Defend");
            fly.RtsButtons.Charge = Order("Charge", fly, "Charge");
            // Goto and GotoAttack share SetPrimary and differ only by the argument, 0 or 1.
            fly.RtsButtons.Goto = Order("Goto", fly, "SetPrimary", 0);
            fly.RtsButtons.GotoAttack = Order("GotoAttack", fly, "SetPrimary", 1);
            Order("Cancel", fly, "Cancel");
            fly.SelectedAmountText = Scenes.Object("SelectedAmount", fly.OrderMenu).AddComponent<Text>();
            fly.AverageHpText = Scenes.Object("AverageHp", fly.OrderMenu).AddComponent<Text>();
            fly.TeamText = Scenes.Object("TeamText", fly.TeamOrderMenu).AddComponent<Text>();
            Scenes.Object("TeamUp", fly.TeamOrderMenu).AddComponent<Button>().onClick.AddPersistentListener(fly, "ChangeTeam", 1);
            Scenes.Object("TeamDown", fly.TeamOrderMenu).AddComponent<Button>().onClick.AddPersistentListener(fly, "ChangeTeam", -1);
        }

        /// <summary>
        /// A null argument picks the listener with no argument. A boxed 0, as Goto passes, is not
        /// null and takes the other path. The Image is added after the Button and returned, so
        /// RtsButtons holds each button's graphic.
        /// </summary>
        static Image Order(string name, FlyCam fly, string method, object argument = null)
        {
            GameObject go = Scenes.Object(name, fly.OrderMenu);
            Button button = go.AddComponent<Button>();
            if (argument == null)
            {
                button.onClick.AddPersistentListener(fly, method);
            }
            else
            {
                button.onClick.AddPersistentListener(fly, method, argument);
            }
            return go.AddComponent<Image>();
        }

        static void Army(string name, Army prefab, int team, Vector3 position, float yaw)
        {
            // Team and ArmyCount are set on the new instance, not on the prefab.
            GameObject go = Object.Instantiate(prefab.gameObject, position, Quaternion.Euler(0, yaw, 0));
            go.name = name;
            Army army = go.GetComponent<Army>();
            army.Team = team;
            army.ArmyCount = 100;
        }
    }
}
