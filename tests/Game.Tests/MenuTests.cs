/*
 * Tests the battle setup menu by sending text commands through EngineTest's Run, then reading
 * widgets back by hierarchy path and checking the menu's statics and PlayerPrefs. Each test calls
 * Start to load MenuMain, either stopping at the intro or going through it to the setup screen,
 * and then clicks, selects, types and steps frames. Restart resets the engine but keeps the
 * PlayerPrefs path set in the constructor, so it checks what a later start reads back. Dispose
 * fails on any recorded engine exception, then clears statics the menu sets, which survive the
 * engine reset.
 */
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : EngineTest
    {
        /// <summary>
        /// Added rows are clones of the row above them, so the second and third row objects carry
        /// one and two "(Clone)" suffixes.
        /// </summary>
        const string Row1 = "Canvas/Setup/Rows/Row1";
        const string Row2 = "Canvas/Setup/Rows/Row1(Clone)";
        const string Row3 = "Canvas/Setup/Rows/Row1(Clone)(Clone)";

        // A fresh start of the program (statics as a new process has them), through the intro to the setup.
        void Start(bool toSetup = true)
        {
            // DidBattle is cleared before MenuMain loads, so a value left by StartBattle, earlier
            // in this test or in another one, does not reach the new start.
            Run("set BattleMenu.DidBattle false", "scene MenuMain");
            if (toSetup)
            {
                // With toSetup false the test stays on the intro, where the first test checks that
                // Intro is active and Setup is not.
                Run("click Canvas/Intro/Close", "click Canvas/Title/Battle");
            }
        }

        void Restart()
        {
            // Repeats the EngineTest constructor's reset and scene registration without choosing a
            // new PlayerPrefs file, so values saved before Restart are the ones the new start
            // reads.
            EngineHost.Reset();
            Scenes.RegisterAll();
            Start();
        }

        static string[] Options(string path)
        {
            // Gives the option captions in dropdown order, so whole lists can be compared with
            // Assert.Equal.
            return Get<Dropdown>(path).options.Select(o => o.text).ToArray();
        }

        static bool Active(string path)
        {
            // activeInHierarchy is also false when a parent is inactive, so a panel under a hidden
            // parent counts as hidden.
            return Inspector.FindObject(path).activeInHierarchy;
        }

        // The statics the menu sets outlive a scene; the next test starts as a new process would.
        public override void Dispose()
        {
            // Checked before base.Dispose calls EngineHost.Reset.
            Assert.Empty(EngineHost.Exceptions);
            base.Dispose();
            // The chained assignment sets all three flags to false.
            BattleMenu.DidBattle = ThreadManager.NoGore = UEBSTwoLighting.DisplayFps = false;
            BattleMenu.ArmiesToSpawn = null;
        }

        [Fact]
        public void StartFillsTheListsShowsTheIntroAndASecondStartRestoresTheLayout()
        {
            // The lists checked below are already filled at the intro, before any click.
            Start(false);
            Assert.True(Active("Canvas/Intro"));
            Assert.False(Active("Canvas/Setup"));
            Assert.Equal(new[] { "Infantry", "Ranged", "Custom" }, Options(Row1 + "/Category"));
            Assert.Equal(new[] { "Swordsman" }, Options(Row1 + "/Unit"));
            Assert.Equal(new[] { "Swordsman", "Archer", "Militia" }, Options("Canvas/Custom/AllUnits"));
            Assert.Equal(new[] { "None" }, Options("Canvas/Custom/CustomUnits"));
            Assert.Equal(new[] { "Arrow", "Bullet" }, Options("Canvas/Custom/Projectile"));
            Assert.Equal(new[] { "Desert", "Dunes" }, Options("Canvas/Setup/MapSelect"));

            // Row1 is set to Ranged before AddArmy, so the new row takes that category, and it
            // gets team 1; StartBattle then saves the two-row layout with Row2's typed amount.
            Run("click Canvas/Intro/Close", "click Canvas/Title/Battle", "select " + Row1 + "/Category 1", "click Canvas/Setup/AddArmy",
                "type " + Row2 + "/Amount 300", "click Canvas/Setup/StartBattle");
            // After Restart the row count, Row2's Ranged unit list, its team and its amount of 300
            // all come back from what StartBattle saved.
            Restart();
            Assert.Equal("2", Get<Text>("Canvas/Setup/ArmyCount").text);
            Assert.Equal(new[] { "Archer" }, Options(Row2 + "/Unit"));
            Assert.Equal(1, Get<Dropdown>(Row2 + "/Team").value);
            Assert.Equal("300", Get<InputField>(Row2 + "/Amount").text);
        }

        [Fact]
        public void RowsAreAddedEditedAndRemovedAndTheStartButtonNeedsTwoTeams()
        {
            Start();
            // One row means one team, so StartBattle stays disabled until a second row exists.
            Assert.False(Get<Button>("Canvas/Setup/StartBattle").interactable);
            Run("click Canvas/Setup/AddArmy", "click Canvas/Setup/AddArmy");

            Assert.Equal("3", Get<Text>("Canvas/Setup/ArmyCount").text);
            // Three rows give three different team colors.
            Assert.Equal(3, new[] { Row1, Row2, Row3 }.Select(r => Get<Image>(r + "/Team").color).Distinct().Count());
            // Row2's map marker is Army1(Clone); the `with` expression forces the marker's alpha
            // to 1, so only the RGB values have to match the row's team color.
            Assert.Equal(Get<Image>(Row2 + "/Team").color, (Color)Get<Image>("Canvas/Map/Zoom/MapImage/Army1(Clone)").color with { a = 1 });
            Assert.Equal(1, Get<Dropdown>(Row2 + "/Team").value);
            Assert.True(Get<Button>("Canvas/Setup/StartBattle").interactable);

            // Space is typed empty and ends up as "1". Rows that keep the default amount hold 1000
            // each, so the total is 1000 + 1000 + 4000 = 6000.
            Run("type " + Row3 + "/Amount 4000", "select " + Row3 + "/Team 2", "type " + Row3 + "/Space");
            Assert.Equal(6000, BattleMenu.TotalBattleSize);
            Assert.Equal("1", Get<InputField>(Row3 + "/Space").text);
            // A marker's scale is the square root of its amount times 0.001: for 4000 that is
            // about 63.25 × 0.001 ≈ 0.0632.
            Assert.Equal(Mathf.Sqrt(4000) * 0.001f, Get<RectTransform>("Canvas/Map/Zoom/MapImage/Army1(Clone)(Clone)").localScale.x, 5);

            float row2Y = Get<RectTransform>(Row2).localPosition.y;
            // One frame passes so the destroyed row is gone and the rows below move up; Row3 takes
            // Row2's old height, and the total drops by 1000 to 5000.
            Run("click " + Row2 + "/Remove", "frames 1");
            Assert.Null(Inspector.FindObject(Row2));
            Assert.Null(Inspector.FindObject("Canvas/Map/Zoom/MapImage/Army1(Clone)"));
            Assert.Equal(row2Y, Get<RectTransform>(Row3).localPosition.y, 3);
            Assert.Equal("2", Get<Text>("Canvas/Setup/ArmyCount").text);
            Assert.Equal(5000, BattleMenu.TotalBattleSize);

            // The custom category's base unit stands twice as far apart.
            Run("select " + Row1 + "/Category 2");
            // For Row1's 1000 units this gives about 31.62 × 0.002 ≈ 0.0632, against 0.0316 for an
            // infantry unit.
            Assert.Equal(Mathf.Sqrt(1000) * 0.002f, Get<RectTransform>("Canvas/Map/Zoom/MapImage/Army1").localScale.x, 5);

            // An amount cleared while it is edited counts as 0; left empty, it becomes 1.
            Run("set " + Row3 + "/Amount InputField.isFocused true", "set " + Row3 + "/Amount InputField.text", "frames 1");
            // Only Row1's 1000 remains, since Row3's cleared field counts as 0.
            Assert.Equal(1000, BattleMenu.TotalBattleSize);
            Run("set " + Row3 + "/Amount InputField.isFocused false", "frames 1");
            // Losing focus with the field still empty writes "1" back.
            Assert.Equal("1", Get<InputField>(Row3 + "/Amount").text);
        }

        [Fact]
        public void TheMapPreviewShowsTheMapTheWheelZoomsItAndTheChosenMapIsLoaded()
        {
            Start();
            Run("select Canvas/Setup/MapSelect 0");
            // The preview sprite uses the very texture object of the listing's first map, and at
            // the starting zoom the scale label reads 0.5 km.
            Assert.Same(Get<MapListing>("Menu").Maps[0].MapImage, Get<Image>("Canvas/Map/Zoom/MapImage").sprite.texture);
            Assert.Equal("<-  0.5 km  ->", Get<Text>("Canvas/Map/Distance").text);

            // One wheel step, applied after a frame, brings the Zoom scale to 2.2, and the label's
            // distance falls to 0.4-something.
            Run("axis Mouse ScrollWheel 1", "frames 1");
            Assert.Equal(2.2f, Get<RectTransform>("Canvas/Map/Zoom").lossyScale.x, 4);
            Assert.StartsWith("<-  0.4", Get<Text>("Canvas/Map/Distance").text);

            // Dunes: twice the terrain, so the rectangles halve, and its corner shifts the armies.
            float scale = Get<RectTransform>("Canvas/Map/Zoom/MapImage/Army1").localScale.x;
            Run("select Canvas/Setup/MapSelect 1", "frames 1");
            Assert.Same(Get<MapListing>("Menu").Maps[1].MapImage, Get<Image>("Canvas/Map/Zoom/MapImage").sprite.texture);
            Assert.StartsWith("<-  0.9", Get<Text>("Canvas/Map/Distance").text);
            Assert.Equal(scale / 2, Get<RectTransform>("Canvas/Map/Zoom/MapImage/Army1").localScale.x, 5);
            Run("click Canvas/Setup/AddArmy", "select " + Row2 + "/Team 1", "click Canvas/Setup/StartBattle");
            // The first army's z is 100 here, against 300 on Desert in the StartBattle test, with
            // x and y unchanged.
            Assert.Equal(new Vector3(500, 999, 100), BattleMenu.ArmiesToSpawn[0].WorldPosition);
            // Four frames carry the load through to DunesMap, whose terrain is 2000 wide.
            Run("frames 4");
            Assert.Equal("DunesMap", EngineHost.ActiveSceneName);
            Assert.Equal(2000, Get<Terrain>("Terrain").terrainData.size.x);
        }

        [Fact]
        public void StartBattleSavesTheLayoutPlacesTheArmiesAndLoadsTheMap()
        {
            Start();
            // Row2 gets orders 1, rank shape 2 and blood on, so each setting can be traced into
            // the spawn list.
            Run("click Canvas/Setup/AddArmy", "select " + Row2 + "/Orders 1", "type " + Row2 + "/Rank 2", "toggle Canvas/Setup/Blood on",
                "click Canvas/Setup/StartBattle");

            BattleMenu.ArmySpawnSettings second = BattleMenu.ArmiesToSpawn[1];
            Assert.Equal(2, BattleMenu.ArmiesToSpawn.Count);
            Assert.Equal(new Vector3(500, 999, 300), BattleMenu.ArmiesToSpawn[0].WorldPosition);
            Assert.Equal(new Vector3(500, 999, 250), second.WorldPosition);
            // Team 1, the default amount of 1000, orders 1, rank shape 2 and spacing 1.
            Assert.Equal((1, 1000, 1, 2f, 1f), (second.Team, second.Amount, second.Orders, second.RankShape, second.Spacing));
            Assert.Same(Prefabs.Armies[0], second.ArmyTospawn);
            // Turning blood on shows up as a BloodVolumeAdd of 0.01.
            Assert.Equal(0.01f, Prefabs.Blood.BloodVolumeAdd);
            Assert.True(NavGrid.EnableRts && NavGrid.FitGridToArmies);
            Assert.Equal(800, NavGrid.ArmyDistance);
            // Saved keys carry a "0" prefix, and row settings add a zero-based row index, so Rank1
            // is Row2's rank shape.
            Assert.Equal(2, PlayerPrefs.GetInt("0ArmyCount"));
            Assert.Equal(2f, PlayerPrefs.GetFloat("0Rank1", 0));

            // The load shows 9% right after the click and 39% after one frame, and three more
            // frames reach DesertMap.
            Assert.Equal("9%", Get<Text>("Canvas/Setup/LoadPercent").text);
            Run("frames 1");
            Assert.Equal("39%", Get<Text>("Canvas/Setup/LoadPercent").text);
            Run("frames 3");
            Assert.Equal("DesertMap", EngineHost.ActiveSceneName);
        }

        [Fact]
        public void CustomUnitsAreEditedSavedOfferedLoadedDeletedAndKept()
        {
            Start();
            Run("click Canvas/Setup/Units", "select Canvas/Custom/AllUnits 1");
            // Base unit 1, Archer, loads health 80, range 50 and accuracy 80 with Ranged on.
            Assert.Equal(("80", "50", "80"), (Get<InputField>("Canvas/Custom/Health").text, Get<InputField>("Canvas/Custom/Range").text, Get<InputField>("Canvas/Custom/Accuracy").text));
            Assert.True(Get<Toggle>("Canvas/Custom/Ranged").isOn);
            GameObject preview = Get<BattleMenu>("Menu").CurrentUnitEdit;
            // The preview stands at (0, 0, 5) and has no CharacterRenderer3.
            Assert.Equal(new Vector3(0, 0, 5), preview.transform.position);
            Assert.Null(preview.GetComponent<CharacterRenderer3>());

            // Health -50 is clamped to "0". The saved unit appears in the custom list but not
            // under Row1's Infantry category.
            Run("type Canvas/Custom/Health -50", "type Canvas/Custom/Name Elite", "click Canvas/Custom/Save");
            Assert.Equal("0", Get<InputField>("Canvas/Custom/Health").text);
            Assert.Equal(new[] { "None", "Elite" }, Options("Canvas/Custom/CustomUnits"));
            Assert.DoesNotContain("Elite", Options(Row1 + "/Unit"));

            Run("type Canvas/Custom/Name Guard", "click Canvas/Custom/Save", "select " + Row1 + "/Category 2");
            // The custom category lists Militia first, then saved units in the order they were
            // saved.
            Assert.Equal(new[] { "Militia", "Elite", "Guard" }, Options(Row1 + "/Unit"));

            Run("select Canvas/Custom/AllUnits 0", "select Canvas/Custom/CustomUnits 1");
            // Loading Elite restores its name, its clamped health and its base unit index 1
            // (Archer), even though AllUnits had just been set to 0.
            Assert.Equal(("Elite", "0", 1), (Get<InputField>("Canvas/Custom/Name").text, Get<InputField>("Canvas/Custom/Health").text, Get<Dropdown>("Canvas/Custom/AllUnits").value));
            // Delete drops Elite from the list, and Close hides the preview unit.
            Run("click Canvas/Custom/Delete", "click Canvas/Custom/Close");
            Assert.Equal(new[] { "None", "Guard" }, Options("Canvas/Custom/CustomUnits"));
            Assert.False(Get<BattleMenu>("Menu").CurrentUnitEdit.activeSelf);

            Restart();
            Run("click Canvas/Setup/Units", "select Canvas/Custom/CustomUnits 1");
            // After Restart, Guard is index 1 because Elite was deleted, and it comes back from
            // PlayerPrefs with Archer as its base unit.
            Assert.Equal(("Guard", "Archer"), (Get<InputField>("Canvas/Custom/Name").text, Options("Canvas/Custom/AllUnits")[Get<Dropdown>("Canvas/Custom/AllUnits").value]));

            // A stored projectile that is no longer there leaves the unit without one, and saving goes on.
            PlayerPrefs.SetString("0CustomProjectile", "Spear");
            Restart();
            Run("click Canvas/Setup/Units", "type Canvas/Custom/Name Scout", "click Canvas/Custom/Save");
            // Scout is stored at index 1 after Guard, and the stored projectile key now reads
            // empty.
            Assert.Equal(("", "Scout"), (PlayerPrefs.GetString("0CustomProjectile"), PlayerPrefs.GetString("1CustomName")));
        }

        [Fact]
        public void GraphicsPresetsDetailsFpsMusicAndGoreAreKeptAndExitQuits()
        {
            Start();
            Run("click Canvas/Setup/Settings", "select Canvas/Settings/Overall 1");
            // Overall preset 1 sets all five detail dropdowns to 1.
            Assert.All(new[] { "Characters", "Bones", "Post", "Environment", "Shadows" }, d => Assert.Equal(1, Get<Dropdown>("Canvas/Settings/" + d).value));
            Run("select Canvas/Settings/Characters 4", "toggle Canvas/Settings/ShowFps on", "slide Canvas/Settings/MusicVol 0.3", "toggle Canvas/Setup/NoGore on");
            // Once a detail differs from the preset, Overall shows 6.
            Assert.Equal(6, Get<Dropdown>("Canvas/Settings/Overall").value);
            Assert.Equal(0.3f, Get<AudioSource>("Music").volume);
            Assert.True(UEBSTwoLighting.DisplayFps);

            // DisplayFps is cleared by hand, so the check after Restart proves the saved setting
            // sets it again.
            UEBSTwoLighting.DisplayFps = false;
            Restart();
            Assert.Equal((6, 4, 1), (Get<Dropdown>("Canvas/Settings/Overall").value, Get<Dropdown>("Canvas/Settings/Characters").value, Get<Dropdown>("Canvas/Settings/Bones").value));
            Assert.True(Get<Toggle>("Canvas/Settings/ShowFps").isOn && UEBSTwoLighting.DisplayFps);
            Assert.Equal(0.3f, Get<AudioSource>("Music").volume);
            Assert.True(Get<Toggle>("Canvas/Setup/NoGore").isOn);

            // Reloading MenuMain stops at the title, where Exit sets QuitRequested.
            Start(false);
            Run("click Canvas/Title/Exit");
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void RowsKeepTheirChoicesWhenListsAreRebuiltStopAtEighteenAndTheLastOneStays()
        {
            Start();
            Run("select " + Row1 + "/Category 1", "click Canvas/Setup/AddArmy");
            // The added row copies Row1's category, and rebuilding the lists leaves Row1's unit
            // list at Archer.
            Assert.Equal(new[] { 1, 1 }, new[] { Row1, Row2 }.Select(r => Get<Dropdown>(r + "/Category").value));
            Assert.Equal(new[] { "Archer" }, Options(Row1 + "/Unit"));

            // Twenty clicks on top of two rows stop at 18.
            for (int i = 0; i < 20; i++)
            {
                Run("click Canvas/Setup/AddArmy");
            }
            Assert.Equal("18", Get<Text>("Canvas/Setup/ArmyCount").text);
            // Twenty removals stop at one row, and Row1 itself stays.
            for (int i = 0; i < 20; i++)
            {
                Run("click Canvas/Setup/RemoveLast");
            }
            Assert.Equal("1", Get<Text>("Canvas/Setup/ArmyCount").text);
            Assert.NotNull(Inspector.FindObject(Row1));
        }

        [Fact]
        public void PerformanceWarningFollowsAddAndRemove()
        {
            Start();
            // One million units on one row gives Poor. Adding two rows gives Unplayable, and
            // removing them gives Poor again, so the warning is recomputed on both add and remove.
            Run("type " + Row1 + "/Amount 1000000");
            Assert.Equal("Performance Warning: Poor.", Get<Text>("Canvas/Setup/Warning").text);
            Run("click Canvas/Setup/AddArmy", "click Canvas/Setup/AddArmy");
            Assert.Equal("Performance Warning: Unplayable!", Get<Text>("Canvas/Setup/Warning").text);
            Run("click Canvas/Setup/RemoveLast", "click Canvas/Setup/RemoveLast");
            Assert.Equal("Performance Warning: Poor.", Get<Text>("Canvas/Setup/Warning").text);
        }

        [Fact]
        public void StatFieldsAreClampedAtZeroAndEmptyOnesBecomeZero()
        {
            Start();
            // A negative range is clamped to "0", and an empty Splash becomes "0".
            Run("click Canvas/Setup/Units", "type Canvas/Custom/Range -2.5", "type Canvas/Custom/Splash");
            Assert.Equal(("0", "0"), (Get<InputField>("Canvas/Custom/Range").text, Get<InputField>("Canvas/Custom/Splash").text));
            // Decimal and whole values stay as typed.
            Run("type Canvas/Custom/Range 3.5", "type Canvas/Custom/Damage 7");
            Assert.Equal(("3.5", "7"), (Get<InputField>("Canvas/Custom/Range").text, Get<InputField>("Canvas/Custom/Damage").text));
        }
    }
}
