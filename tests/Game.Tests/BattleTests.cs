/*
 * Drives whole battles through text commands given to Run: each test opens the main menu or loads
 * the desert map straight away, clicks UI paths, presses keys and steps frames, then checks UI
 * texts, static fields, values set on compute shaders and data read back from GPU buffers. The
 * constructor clears the statics a battle leaves before every test, and Dispose fails the test if
 * the engine recorded an exception, then loads an empty scene. MenuBattle needs Menu first,
 * because its row paths live on the setup screen that Menu opens. Gui reads the log, and Count
 * writes values into the slots the GPU would fill.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class BattleTests : EngineTest
    {
        /// <summary>
        /// Row2 is the copy of the first row that clicking AddArmy makes, named with the (Clone)
        /// suffix of an instantiated copy.
        /// </summary>
        const string Row1 = "Canvas/Setup/Rows/Row1";
        const string Row2 = "Canvas/Setup/Rows/Row1(Clone)";
        /// <summary>
        /// Ends in a slash, so child names are appended directly, as in Orders + "TeamOrderMenu".
        /// </summary>
        const string Orders = "BattleUI/OrderUI/";

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so these resets run before every
        /// one.
        /// </summary>
        public BattleTests()
        {
            // The statics a new process starts with, whatever an earlier test left behind.
            BattleMenu.ArmiesToSpawn = null;
            BattleMenu.InMainMenu = BattleMenu.DidBattle = FlyCam.PositionToArmy = false;
            NavGrid.EnableRts = NavGrid.DisableRts = NavGrid.FitGridToArmies = false;
            Army.FarthestArmies = 0;
            ThreadManager.Teams = null;
        }

        public override void Dispose()
        {
            // Checked before leaving the battle, so any exception the engine recorded during the
            // test fails it.
            Assert.Empty(EngineHost.Exceptions);
            // Leaving the battle resets the game's statics, as the next test expects.
            EngineHost.RegisterScene("End", () => { });
            // End is registered with a builder that adds nothing, so loading it replaces the
            // battle with an empty scene.
            EngineHost.LoadScene("End");
            base.Dispose();
        }

        // From the menu: a row of swordsmen and, on team 2, a row of the given unit 200 m north.
        void MenuBattle(int amount1, int amount2, int category2 = 0, int unit2 = 0)
        {
            // In order: row 1's amount, a new row given the second team (dropdown index 1), its
            // category, unit and amount, then the second army's map marker is moved and the battle
            // started; 5 frames let the map load. MenuBattle(200, 150, 2, 1) gives 200 against 150
            // of category 2, unit 1.
            Run("type " + Row1 + "/Amount " + amount1, "click Canvas/Setup/AddArmy", "select " + Row2 + "/Team 1", "select " + Row2 + "/Category " + category2,
                "select " + Row2 + "/Unit " + unit2, "type " + Row2 + "/Amount " + amount2,
                "set Canvas/Map/Zoom/MapImage/Army1(Clone) RectTransform.anchoredPosition 250,250", "click Canvas/Setup/StartBattle", "frames 5");
        }

        void Menu()
        {
            // Closes the intro panel and opens the battle setup whose rows MenuBattle fills.
            Run("scene MenuMain", "click Canvas/Intro/Close", "click Canvas/Title/Battle");
        }

        // The battle opened on its own: two armies of 100 on two teams, spawned and read back.
        void Battle()
        {
            Run("scene DesertMap", "frames 20");
        }

        string Gui()
        {
            // Only the text after this mark is returned, so GUI dumps from earlier in the test can
            // neither satisfy a Contains nor fail a DoesNotContain.
            int mark = Log.ToString().Length;
            Run("gui");
            return Log.ToString().Substring(mark);
        }

        static float Number(string args)
        {
            // Parsed with the invariant culture, so a value such as 3.6 reads the same whatever
            // the machine's locale.
            return float.Parse(Inspector.Get(args), CultureInfo.InvariantCulture);
        }

        // What the GPU would have counted in a KillCounts slot.
        void Count(int slot, params int[] values)
        {
            // Count(5, 30, 2400), for example, runs "count 5 30 2400".
            Run("count " + slot + " " + string.Join(" ", values));
        }

        [Fact]
        public void MenuArmiesSpawnWithTheirAmountsAndCustomStatsInFormation()
        {
            Menu();
            // Saves unit 1 of the custom list as Guard with 500 health and 33 damage; MenuBattle's
            // category 2, unit 1 then picks it for team 2, as the stats read from AllArmies[1]
            // confirm.
            Run("click Canvas/Setup/Units", "select Canvas/Custom/AllUnits 1", "type Canvas/Custom/Health 500", "type Canvas/Custom/Damage 33",
                "type Canvas/Custom/Name Guard", "click Canvas/Custom/Save", "click Canvas/Custom/Close");
            MenuBattle(200, 150, 2, 1);

            // The loading overlay climbs while the first paths are baked, then clears.
            var shown = new System.Collections.Generic.List<int>();
            // Samples the overlay once per frame for 30 frames; a frame without the text adds
            // nothing.
            for (int i = 0; i < 30; i++)
            {
                Match m = Regex.Match(Gui(), @"Initializing Battle\.\. (\d+)%");
                if (m.Success)
                {
                    shown.Add(int.Parse(m.Groups[1].Value));
                }
                Run("frames 1");
            }
            // At least three different percentages, never falling: 10, 10, 40, 90 passes, while 40
            // then 10 fails because sorting would change the list.
            Assert.True(shown.Distinct().Count() >= 3);
            Assert.Equal(shown.OrderBy(p => p), shown);
            // 60 more frames let loading finish before the overlay must be gone.
            Run("frames 60");
            string gui = Gui();
            Assert.DoesNotContain("Initializing", gui);
            Assert.Contains("Label: Press K To Start Battle", gui);
            Assert.Contains("Label: Team 1.  Total Kills: 0. Troops remaining: 200", gui);
            Assert.Contains("Label: Team 2.  Total Kills: 0. Troops remaining: 150", gui);

            Army guard = ThreadManager.AllArmies[1];
            Assert.Equal((500, 33, "Arrow(Clone)"), (guard.MaxHealth, guard.Damage, guard.Projectile.name));
            // 350 is 200 + 150; the first army's units come before the second's in the buffer, so
            // Skip(200) is exactly the guards.
            Army.GPUAi[] ai = new Army.GPUAi[350];
            Army.AllAi.GetData(ai);
            Assert.Equal(350, Army.AllAi.count);
            Assert.All(ai.Skip(200), u => Assert.Equal((1, 500), (u.Army, u.Health)));
            // 200 swordsmen in 14 ranks of 15 behind the front at z 300, 1 m apart.
            Assert.All(ai.Take(200), u => Assert.True(Mathf.Abs(u.Position.x - 500) < 7.5f && u.Position.y > 286.5f && u.Position.y < 300.5f));
            // 200 units make 13 full ranks of 15 plus one of 5, hence 14 ranks and a depth under
            // 14 m; the x check keeps them within 7.5 m of 500, and a span over 13 m shows each
            // rank spreads its 15 units 1 m apart.
            Assert.True(ai.Take(200).Max(u => u.Position.x) - ai.Take(200).Min(u => u.Position.x) > 13);

            // Each pass refreshes the obstacles of the grid's next square.
            Vector4 square = NavGrid.navGpu.GetVector("StartOffset");
            // StartOffset is read before and after one frame; a new value shows the pass moved to
            // another square.
            Run("frames 1");
            Assert.NotEqual(square, NavGrid.navGpu.GetVector("StartOffset"));
        }

        [Fact]
        public void KStartsTheBattleAndTheMusicAndTheWinCheckNamesTheWinner()
        {
            Battle();
            Run("key K", "frames 1");
            Assert.True(ThreadManager.StartBattle);
            Assert.Equal("True", Inspector.Get("THREADMANAGE ThreadManager.musicSource1.isPlaying"));
            Assert.StartsWith("Song", Inspector.Get("THREADMANAGE ThreadManager.musicSource1.clip"));
            string gui = Gui();
            Assert.DoesNotContain("Press K", gui);
            Assert.DoesNotContain("Won!", gui);

            // Every archer dead: deaths are counted after the kills, one slot per army.
            Count(ThreadManager.AllArmies[1].MyArmyIndex + 2, 100);
            // 100 deaths are the whole second army of 100, so within 3 frames the win check names
            // team 1 and plays the victory clip.
            Run("frames 3");
            Assert.Contains("Label: Team 1 (Swordsman) Won!", Gui());
            Assert.Contains("Troops remaining: 0", Gui());
            Assert.Equal("Victory (AudioClip)", Inspector.Get("THREADMANAGE ThreadManager.musicSource2.clip"));
        }

        [Fact]
        public void EscapeAsksYGoesBackToTheMenuForACleanSecondBattleAndLoReloads()
        {
            Menu();
            MenuBattle(100, 100);
            // Taken from this first battle, whose marker stands at 250,250, to compare with the
            // closer second one.
            float farthest = Army.FarthestArmies;
            Run("frames 20", "key Escape");
            Assert.Contains("Label: Are you sure you want to quit to menu? Y/N", Gui());
            Run("key N");
            Assert.DoesNotContain("Are you sure", Gui());

            // The buffers are taken before leaving so they can be checked afterwards; each must be
            // released (IsValid false) once Y returns to the menu.
            CharacterRenderer3 swordsmen = ThreadManager.AllArmies[0].CharacterMesh;
            ComputeBuffer[] buffers = { swordsmen.MatrixBuffer, swordsmen.MatrixCompute, swordsmen.AnimPlayInfo, swordsmen.PositionLerps, swordsmen.BoneKeysBuff };
            Run("key Escape", "key Y", "frames 1");
            Assert.Equal("MenuMain", EngineHost.ActiveSceneName);
            Assert.DoesNotContain(buffers, b => b.IsValid());
            Assert.True(Inspector.FindObject("Canvas/Setup").activeInHierarchy);
            // Back in the menu the spawn list and the team table are null again, so the next
            // battle starts from nothing.
            Assert.Null(BattleMenu.ArmiesToSpawn);
            Assert.Null(ThreadManager.Teams);

            // Closer armies: the span is this battle's own.
            Run("type " + Row1 + "/Amount 50", "set Canvas/Map/Zoom/MapImage/Army1(Clone) RectTransform.anchoredPosition 250,180", "click Canvas/Setup/StartBattle", "frames 20");
            Assert.Equal("DesertMap", EngineHost.ActiveSceneName);
            // The marker now sits at 250,180 instead of 250,250, and the span must come out under
            // half the first battle's.
            Assert.True(Army.FarthestArmies < farthest / 2);
            Assert.Equal(2, ThreadManager.Teams.Count);
            // 150 is the new 50 plus the second row's 100, kept from the first battle; none of the
            // first battle's 200 units are counted.
            Assert.Equal(150, Army.GlobalTotalAi);
            Assert.Contains("Troops remaining: 50", Gui());

            ThreadManager first = Get<ThreadManager>("THREADMANAGE");
            // Holding L and O together for a frame reloads the map: the scene name stays, but a
            // new ThreadManager is built.
            Run("down L", "down O", "frames 1", "up L", "up O", "frames 1");
            Assert.Equal("DesertMap", EngineHost.ActiveSceneName);
            Assert.NotSame(first, Get<ThreadManager>("THREADMANAGE"));
        }

        [Fact]
        public void FreeCameraMovesAtItsSpeedsTurnsKeepsAboveGroundAndGoesCinematic()
        {
            Battle();
            Transform cam = Get<Transform>("MainCamera");
            Vector3 start = cam.position;
            Run("down W", "frames 60");
            // Holding W for 60 frames settles the speed at 12.
            Assert.Equal(12, Number("MainCamera FlyCam.curmove"), 0.1f);
            Assert.True(cam.position.z > start.z + 8);
            Run("down LeftShift", "frames 60");
            // Shift raises it to 72, six times 12.
            Assert.Equal(72, Number("MainCamera FlyCam.curmove"), 2f);
            // Tapping Shift and holding it again reaches 288, four times 72.
            Run("up LeftShift", "key LeftShift", "down LeftShift", "frames 120");
            Assert.Equal(288, Number("MainCamera FlyCam.curmove"), 5f);
            Run("up LeftShift", "down LeftControl", "frames 300");
            // Control alone brings it down to 3.6, 0.3 of the base 12.
            Assert.Equal(3.6f, Number("MainCamera FlyCam.curmove"), 0.1f);

            Run("up LeftControl", "up W", "down E", "frames 240", "up E");
            // Descending with E for 240 frames stops one unit above the terrain height under the
            // camera.
            Assert.Equal(Get<Terrain>("Terrain").SampleHeight(cam.position) + 1, cam.position.y, 1);
            Run("down Q", "frames 60", "up Q");
            Assert.True(cam.position.y > 5);
            // Paused, the camera flies on and still keeps above the ground.
            Run("set Time.timeScale 0", "down E", "frames 240", "up E", "set Time.timeScale 1");
            Assert.Equal(Get<Terrain>("Terrain").SampleHeight(cam.position) + 1, cam.position.y, 1);

            float yaw = cam.eulerAngles.y;
            Run("axis Mouse X 5", "frames 10", "axis Mouse X 0");
            // Five units of Mouse X over 10 frames must turn the yaw by more than 3 degrees.
            Assert.True(cam.eulerAngles.y > yaw + 3);

            // The local collision plane keeps under the camera and asks for the 8 x 8 heights around it.
            Transform plane = Get<Transform>("Local collision");
            Assert.Equal((cam.position.x, cam.position.z), (plane.position.x, plane.position.z));
            Assert.Equal(8, NavGrid.navGpu.GetInt("GrabRes"));

            Run("key C");
            Assert.True(FlyCam.CinematicMode);
            // Cinematic mode hides the order panel and the battle labels; a second C brings the
            // panel back.
            Assert.False(Inspector.FindObject(Orders).activeSelf);
            string gui = Gui();
            Assert.DoesNotContain("God Power", gui);
            Assert.DoesNotContain("Troops remaining", gui);
            Run("key C");
            Assert.True(Inspector.FindObject(Orders).activeSelf);
        }

        [Fact]
        public void RtsDragSelectsRightClickOrdersATargetAndTheButtonsChangeTheOrder()
        {
            Battle();
            Run("key R");
            // R turns RTS controls on and shows the team order menu; two TeamUp clicks make its
            // label read 2.
            Assert.True(Get<FlyCam>("MainCamera").RtsControls);
            Assert.True(Inspector.FindObject(Orders + "TeamOrderMenu").activeSelf);
            Run("click " + Orders + "TeamOrderMenu/TeamUp", "click " + Orders + "TeamOrderMenu/TeamUp");
            Assert.Equal("2", Get<Text>(Orders + "TeamOrderMenu/TeamText").text);

            Run("mouse 800 700", "down Mouse0", "frames 1", "mouse 1100 400", "frames 1", "up Mouse0", "frames 1");
            ComputeShader ai = Army.AiCompute;
            // The drag from (800, 700) to (1100, 400) gives a box centred at ((800 + 1100) / 2,
            // (700 + 400) / 2) = (950, 550) with half-sizes 300 / 2 = 150; the shader's
            // TeamSelected is 1 while the label shows 2.
            Assert.Equal((new Vector4(950, 550), new Vector4(150, 150), 1), (ai.GetVector("boxpos"), ai.GetVector("boxscale"), ai.GetInt("TeamSelected")));
            // The order menu stays hidden until the selection count comes back.
            Assert.False(Inspector.FindObject(Orders + "OrderMenu").activeSelf);
            // The selection kernel counts 30 units with 2400 health in all.
            Count(Army.AvHpIndex - 1, 30, 2400);
            // 2400 health over 30 units is the average of 80 the menu must show after two frames.
            Run("frames 2");
            Assert.Equal("Units Selected: 30", Get<Text>(Orders + "OrderMenu/SelectedAmount").text);
            Assert.Equal("Average Health: 80", Get<Text>(Orders + "OrderMenu/AverageHp").text);

            // Over the order panel a click does not select.
            Run("hover BattleUI/OrderUI on", "mouse 100 100", "down Mouse0", "frames 1", "up Mouse0", "frames 1", "hover BattleUI/OrderUI off");
            // The box keeps its earlier centre, so the click over the panel started no selection,
            // and the flag that blocked it is cleared once the button is released.
            Assert.Equal(new Vector4(950, 550), ai.GetVector("boxpos"));
            Assert.False(Get<FlyCam>("MainCamera").NoDragSelect);
            Run("click " + Orders + "OrderMenu/Charge", "click " + Orders + "OrderMenu/GotoAttack");
            // Charge sets suborder 2 and GotoAttack sets the primary order 1.
            Assert.Equal((2, 1), (ai.GetInt("suborder"), FlyCam.primaryOrder));

            Run("mouse 960 300", "down Mouse1", "frames 1", "up Mouse1", "frames 4");
            Target target = Assert.Single(NavGrid.TargetList);
            Ray ray = Get<Camera>("MainCamera").ScreenPointToRay(new Vector3(960, 300));
            // The target lies on the ground, y 0 to 3 decimals.
            Assert.Equal(0, target.transform.position.y, 3);
            // The camera still eases to its command height, so the ray has moved a little since.
            Assert.True(Vector3.Cross(ray.direction, target.transform.position - ray.origin).magnitude < 1);
            // The target aims at team 1 from the selection's centre; the AI shader gets its team
            // as the current order with the check flag raised, and the nav shader gets its
            // position.
            Assert.Equal((1, FlyCam.SelectCenter), (target.TargetsTeam, target.LastPosition));
            Assert.Equal((target.Team, true), (ai.GetInt("CurrentOrder"), ai.GetBool("CheckOrder")));
            Assert.Equal((Vector4)target.transform.position, NavGrid.navGpu.GetVector("targ"));
            Run("frames 10");
            // The check flag is lowered again within 10 frames.
            Assert.False(ai.GetBool("CheckOrder"));
        }

        [Fact]
        public void GodPowersArePickedByWheelAndNumberAndAClickFiresFromTheCamera()
        {
            Battle();
            // One notch up on the wheel picks Meteor.
            Run("axis Mouse ScrollWheel 1", "frames 1", "axis Mouse ScrollWheel 0", "frames 1");
            Assert.Contains("Label: God Power Selected: Meteor (Num keys or mouse wheel to switch)", Gui());
            // Plague is locked, so 3 picks the last unlocked power.
            Run("key 3");
            Assert.Contains("God Power Selected: Lightning", Gui());
            Run("key 1");

            // After 1, only the meteor is marked to fire from the camera, as the next two checks
            // show.
            ProjectileSettings meteor = Get<ProjectileSettings>("Meteor(Clone)");
            Assert.True(meteor.CameraFireTest);
            Assert.False(Get<ProjectileSettings>("Lightning(Clone)").CameraFireTest);
            Run("key Mouse0");
            ProjectileSettings.Shot[] shots = new ProjectileSettings.Shot[1];
            meteor.ProjectilesAdd.GetData(shots);
            Transform cam = Get<Transform>("MainCamera");
            // The shot starts at the camera with speed 60, damage 500 and shooter id -1, and flies
            // along the camera's forward vector to within 1e-5.
            Assert.Equal((cam.position, 60f, 500, -1), (shots[0].Position, shots[0].Speed, shots[0].Damage, shots[0].ShooterId));
            Assert.True(Vector3.Distance(cam.forward, shots[0].Direction) < 1e-5f);
            int[] counts = new int[500];
            Army.KillCounts.GetData(counts);
            // The meteor's counter slot holds the one shot fired.
            Assert.Equal(1, counts[meteor.CounterSlot]);
        }

        [Fact]
        public void MusicAmbienceAndUnitSoundsFollowTheReadback()
        {
            Battle();
            ThreadManager tm = Get<ThreadManager>("THREADMANAGE");
            // Rivers and the lake are silent before the battle starts.
            Assert.DoesNotContain(tm.RiverSounds.Append(tm.Lake), s => s.isPlaying);
            Run("key K", "frames 1");
            // Clip strings read like "Victory (AudioClip)", so the first word is the clip's name,
            // which must be in the playlist.
            Assert.Contains(Inspector.Get("THREADMANAGE ThreadManager.MusicSource.clip").Split(' ')[0], tm.MusicPlaylist.Select(c => c.name));

            // The first swordsman speaks (sound 0, stamped with the id the GPU was given), the
            // second's swing carries a stale id, and 2000 units talk.
            const string Local = " ThreadManager.LocalAiBuffer";
            Run("unit 0 Position 505,390" + Local, "unit 0 CurrentSound 0," + ThreadManager.CurrentSoundId + Local,
                "unit 1 CurrentSound 2," + (ThreadManager.CurrentSoundId - 1) + Local);
            Count(ThreadManager.CrowdSoundId, 2000);
            Run("frames 8");
            // Only one source plays: the swordsman's sound 0 carries the current id, while unit
            // 1's id, one lower, brings no sound.
            AudioSource voice = tm.Sources.Single(s => s.isPlaying);
            Assert.StartsWith("SwordsIdle", voice.clip.name);
            // The voice stands at the unit's 505, 390 on x and z, 1.5 up.
            Assert.Equal(new Vector3(505, 1.5f, 390), voice.transform.position);
            Run("frames 120");
            // After 120 frames the 2000 talking units have raised the crowd above 0.3, while with
            // no gunfire its source stays at 0.
            Assert.True(tm.CrowdSource.volume > 0.3f);
            Assert.Equal(0, tm.GunfightSource.volume);
        }

        [Fact]
        public void LiquidVolumesToggleTheEmitterAsksForARebuildWaterFollowsAndNightIsApplied()
        {
            Battle();
            Run("set LiquidEmmitter LiquidEmmitter.UpdateDynamic true", "frames 2");
            // The whole log is counted, so messages written while the map loaded count too.
            Assert.Equal(2, Regex.Matches(Log.ToString(), "CREATED LIQUID EMMITTERS").Count);
            Run("key V");
            Assert.False(Get<NavGrid>("NavGrid").LiquidVolumes);

            Transform water = Get<Transform>("Water");
            Run("down D", "frames 240", "up D");
            Transform cam = Get<Transform>("MainCamera");
            // Flying right with D for 240 frames, the water follows the camera past 520 to within
            // 20 on x and stays at height 0.
            Assert.True(water.position.x > 520 && Mathf.Abs(water.position.x - cam.position.x) <= 20);
            Assert.Equal(0, water.position.y);

            TimeOfDayUEBStwo day = Get<TimeOfDayUEBStwo>("Lighting");
            // Ambient sky at 0.6 of SkyTop, the sun in SunCol and fog at 0.8 of SkyHorz.
            Assert.Equal(day.SkyTop * 0.6f, RenderSettings.ambientSkyColor);
            Assert.Equal(day.SunCol, Get<BGUEBSLight>("Sun").color);
            Assert.Equal(day.SkyHorz * 0.8f, Get<UEBSTwoLighting>("Lighting").FogColor);

            // Opened with liquid volumes off, the grid closes cleanly, and V makes every volume texture.
            EngineHost.RegisterScene("DryMap", () => { DesertMap.Build(1000, Vector3.zero); GameObject.Find("NavGrid").GetComponent<NavGrid>().LiquidVolumes = false; });
            // DryMap is the desert map with liquid volumes switched off as it is built; loading it
            // twice closes one such grid, and V then creates the current volume texture.
            Run("scene DryMap", "frames 2", "scene DryMap", "frames 2", "key V", "frames 1");
            Assert.NotNull(Get<NavGrid>("NavGrid").LiquidVolumeCurrent);
        }

        [Fact]
        public void WithRtsOffTheGridStillMakesItsOrderArrays()
        {
            Menu();
            // Switching the Rts toggle off before the battle sets DisableRts; the order arrays are
            // still made, each one layer deep.
            Run("toggle Canvas/Setup/Rts off");
            MenuBattle(100, 100);
            Run("frames 2");
            Assert.True(NavGrid.DisableRts);
            Assert.Equal((1, 1), (NavGrid.GridNavOrder.volumeDepth, NavGrid.NavOrderDirection.volumeDepth));
        }

        [Fact]
        public void TheAiDebugPickerPlacesItsCubesAndTheFreezeFlagsStopWhatTheyName()
        {
            Battle();
            ThreadManager tm = Get<ThreadManager>("THREADMANAGE");
            Run("set THREADMANAGE ThreadManager.AiDebugging.EnableAiDebug true", "frames 1");
            const string Picker = " THREADMANAGE ThreadManager.AiDebugging.DebugBuff";
            // With the picker on, two units are written into its debug buffer.
            Run("unit 0 Position 510,420" + Picker, "unit 0 Height 2" + Picker, "unit 1 Position 490,380" + Picker, "frames 1");
            // The selector cube takes unit 0's x, height and z; the selected cube takes unit 1's x
            // and z at height 0, and Selected keeps that unit.
            Assert.Equal(new Vector3(510, 2, 420), tm.AiDebugging.SelectorCube.position);
            Assert.Equal(new Vector3(490, 0, 380), tm.AiDebugging.SelectedCube.position);
            Assert.Equal(new Vector2(490, 380), tm.AiDebugging.Selected.Position);

            ComputeShader ai = Army.AiCompute;
            int draws = Graphics.DrawMeshInstancedIndirectCount;
            Run("set THREADMANAGE ThreadManager.FreezeRendering true", "frames 2");
            // Over 2 frames the indirect draw count must not grow, while RenderCalls is above 0.
            Assert.Equal(draws, Graphics.DrawMeshInstancedIndirectCount);
            Assert.True(tm.RenderCalls > 0);
            Run("set THREADMANAGE ThreadManager.FreezeAll true", "frames 1");
            // Each baseline is read one frame after its flag is set; 10 more frames must then add
            // no dispatch of kernel 0 (FreezeAll) or of kernel 8 (FreezeAi).
            int moves = ai.GetDispatchCount(0);
            Run("frames 10");
            Assert.Equal(moves, ai.GetDispatchCount(0));
            Run("set THREADMANAGE ThreadManager.FreezeAi true", "frames 1");
            int passes = ai.GetDispatchCount(8);
            Run("frames 10");
            Assert.Equal(passes, ai.GetDispatchCount(8));
        }

        [Fact]
        public void OrderTargetsReuseTheirSlotsAndDestroyTheOldestOnceAllAreTaken()
        {
            Battle();
            // Only two target slots, and RTS on so that right-clicks make targets.
            Run("set NavGrid NavGrid.MaxActiveTargets 2", "key R");
            int[] ids = new int[3];
            Target[] made = new Target[3];
            for (int i = 0; i < 3; i++)
            {
                // Right-clicks at x 900, 950 and 1000 on row 300, each held for a frame with two
                // frames after.
                Run("mouse " + (900 + i * 50) + " 300", "down Mouse1", "frames 1", "up Mouse1", "frames 2");
                ids[i] = Target.LatestTarg;
                made[i] = NavGrid.TargetList[ids[i]];
            }
            // The third target reuses slot 0: with both slots taken, the oldest, the first, is
            // destroyed.
            Assert.Equal(new[] { 0, 1, 0 }, ids);
            // Written with == so a destroyed object compares as null through Object's equality
            // operator rather than by reference.
            Assert.True(made[0] == null);
            Assert.Equal(new[] { made[2], made[1] }, NavGrid.TargetList);
        }

        [Fact]
        public void CpuShotsLeaveABurstApartAndSpreadOnlyBelowFullAccuracy()
        {
            Battle();
            ProjectileSettings arrows = Get<ProjectileSettings>("Arrow(Clone)");
            // Position (1, 2, 3), forward, damage 15, speed 50, full accuracy 100, 3 shots 0.04 s
            // apart, shooter 7, as the checks below bear out.
            arrows.FireProjectileCpu(new Vector3(1, 2, 3), Vector3.forward, 15, 50, 100, 3, 0.04f, 7);
            // Each frame the pass would take what was counted; the shots come 0.04 s apart.
            int[] handed = new int[7];
            int[] count = new int[1];
            for (int f = 0; f < handed.Length; f++)
            {
                // The slot is cleared before each frame, so each reading holds only what that
                // frame handed over.
                Count(arrows.CounterSlot, 0);
                Run("frames 1");
                Army.KillCounts.GetData(count, 0, arrows.CounterSlot, 1);
                handed[f] = count[0];
            }
            // Three shots, one on every second frame, then none.
            Assert.Equal(new[] { 1, 0, 1, 0, 1, 0, 0 }, handed);
            ProjectileSettings.Shot[] shots = new ProjectileSettings.Shot[1];
            arrows.ProjectilesAdd.GetData(shots);
            Assert.Equal((new Vector3(1, 2, 3), Vector3.forward, 50f, 15, 7), (shots[0].Position, shots[0].Direction, shots[0].Speed, shots[0].Damage, shots[0].ShooterId));

            // Accuracy 0 and a single shot: the direction turns away from forward but stays a unit
            // vector to 4 decimals.
            arrows.FireProjectileCpu(Vector3.zero, Vector3.forward, 15, 50, 0, 1, 0, 7);
            Run("frames 1");
            arrows.ProjectilesAdd.GetData(shots);
            Assert.NotEqual(Vector3.forward, shots[0].Direction);
            Assert.Equal(1, shots[0].Direction.magnitude, 4);
        }
    }
}
