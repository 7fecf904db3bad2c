/*
 * Builds the menu scene: one BattleMenu and one MapListing on the Menu object, plus a canvas of
 * six panels whose controls are stored in BattleMenu fields and bound to its methods by name. Each
 * UI object is made by Rect as a child with a RectTransform, then given one component by a small
 * helper. Button and the dropdown helpers pick the listener form by whether an argument was given.
 * Several buttons switch panels by calling SetActive on them. The unit editor and settings panels
 * are each deactivated only after they are filled, so their fields stay assigned while hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // MenuMain: BattleMenu with its canvas (title, intro, army setup with one row, map preview, unit
    // editor, settings), wired as the editor wires it, and a MapListing naming DesertMap and DunesMap.
    public static class MenuMain
    {
        /// <summary>
        /// These are six quality names at indices 0 to 5. The overall preset and every detail
        /// dropdown share them, so an index means the same level in each.
        /// </summary>
        static readonly string[] Levels = { "VeryLow", "Low", "Medium", "High", "VeryHigh", "Ultra" };

        public static void Build()
        {
            GameObject root = Scenes.Object("Menu");
            BattleMenu menu = root.AddComponent<BattleMenu>();
            MapListing maps = root.AddComponent<MapListing>();
            // Size and corner match what Scenes passes to DesertMap.Build for the scene of the
            // same name. A change to one needs the same change in the other.
            maps.Maps.Add(Map("Desert", "DesertMap", 1000, Vector3.zero, Color.yellow));
            maps.Maps.Add(Map("Dunes", "DunesMap", 2000, new Vector3(-500, 0, -500), new Color(1, 0.6f, 0.2f)));
            menu.Maps = maps;
            menu.Armies = Prefabs.Armies;
            menu.AllProjectiles.AddRange(Prefabs.Projectiles);
            menu.BloodVolumeSet = Prefabs.Blood;
            menu.CharacterSpawnPos = Scenes.Object("CharacterSpawnPos").transform;
            // The spawn point is 5 m along z, turned 180 degrees to face back toward the origin.
            menu.CharacterSpawnPos.position = new Vector3(0, 0, 5);
            menu.CharacterSpawnPos.rotation = Quaternion.Euler(0, 180, 0);
            menu.Musics = new[] { Music("Music", 120) };
            menu.LoadMusic = Music("LoadMusic", 30).gameObject;
            // There are four colours for the four team options, and the first row takes Cols[0].
            menu.Cols = new[] { Color.red, Color.blue, Color.green, Color.yellow };

            // A null parent leaves the canvas at the scene root.
            Transform canvas = Rect("Canvas", null);
            canvas.gameObject.AddComponent<Canvas>();
            Transform title = Rect("Title", canvas);
            Transform intro = Rect("Intro", canvas);
            Transform setup = Rect("Setup", canvas);
            Transform map = Rect("Map", canvas);
            Transform custom = Rect("Custom", canvas);
            Transform settings = Rect("Settings", canvas);
            menu.MainStart = title;
            menu.IntroCredit = intro;
            menu.MainCanv = setup;
            menu.BattleMap = map;

            // One click hides the title and shows both the setup panel and the map panel.
            Button battle = Button("Battle", title, title.gameObject, "SetActive", false);
            battle.onClick.AddPersistentListener(setup.gameObject, "SetActive", true);
            battle.onClick.AddPersistentListener(map.gameObject, "SetActive", true);
            Button("Settings", title, settings.gameObject, "SetActive", true);
            Button("Exit", title, menu, "ExitGame");
            Label("Credit", intro, "A mass-battle game");
            Button("Close", intro, intro.gameObject, "SetActive", false);

            // Army setup: the buttons, the battle options, the map choice and the first row.
            Button("AddArmy", setup, menu, "AddArmy");
            Button("RemoveLast", setup, menu, "RemoveLastArmy");
            menu.StartBattleButton = Button("StartBattle", setup, menu, "StartBattle");
            // This shows the editor panel and also calls OpenCustomMenu. The editor's Close button
            // mirrors it with CloseCustomMenu.
            Button("Units", setup, custom.gameObject, "SetActive", true).onClick.AddPersistentListener(menu, "OpenCustomMenu");
            Button("Settings", setup, settings.gameObject, "SetActive", true);
            menu.EnableRts = Toggle("Rts", setup, true);
            menu.BloodVolumes = Toggle("Blood", setup, false);
            menu.MapBoundary = Toggle("Bounds", setup, true);
            menu.NoGore = Toggle("NoGore", setup, false);
            menu.NoGore.onValueChanged.AddPersistentListener(menu, "SaveGore");
            menu.MapSelect = Drop("MapSelect", setup);
            menu.MapSelect.onValueChanged.AddPersistentListener(menu, "ChangeMapSelect");
            // The count starts at 1, matching the single row built below.
            menu.ArmyCount = Label("ArmyCount", setup, "1");
            menu.PerformanceWarning = Label("Warning", setup, "");
            menu.LoadPercent = Label("LoadPercent", setup, "");
            menu.LoadBar = Rect("LoadBar", setup).gameObject.AddComponent<Image>();
            menu.LoadBar.fillAmount = 0;

            // The map preview: Center is the zoom pivot, Zoom holds the map image and the army
            // rectangles, placed in the image's pixels from its corner.
            menu.Center = (RectTransform)Rect("Center", map);
            menu.Zoom = (RectTransform)Rect("Zoom", map);
            // The map image is a child of Zoom, and each army rectangle is a child of the image,
            // so both move and scale together inside Zoom.
            menu.MapSprite = Rect("MapImage", menu.Zoom).gameObject.AddComponent<Image>();
            menu.MapSprite.rectTransform.sizeDelta = new Vector2(500, 500);
            menu.DistanceMeasure = Label("Distance", map, "");

            // This is the first army row, 900 by 60, under a Rows holder in the setup panel.
            Transform row = Rect("Row1", Rect("Rows", setup));
            ((RectTransform)row).sizeDelta = new Vector2(900, 60);
            ParentUnitMenu unit = row.gameObject.AddComponent<ParentUnitMenu>();
            unit.Team = Drop("Team", row, "Team1", "Team2", "Team3", "Team4");
            unit.Team.gameObject.AddComponent<Image>().color = menu.Cols[0];
            unit.Category = Drop("Category", row);
            // Category also passes the row itself, so the menu is told which row changed. It gets
            // UpdateArmies as well in the loop below.
            unit.Category.onValueChanged.AddPersistentListener(menu, "RefreshUnitTypes", unit);
            unit.Unit = Drop("Unit", row);
            unit.Orders = Drop("Orders", row, "Advance", "Hold");
            unit.Amount = Field("Amount", row, InputField.ContentType.IntegerNumber, "1000");
            unit.Space = Field("Space", row, InputField.ContentType.DecimalNumber, "1");
            unit.Rank = Field("Rank", row, InputField.ContentType.DecimalNumber, "1");
            // Dropdowns report each change, while input fields report only when editing ends, so
            // UpdateArmies is not called on every keystroke.
            foreach (Dropdown d in new[] { unit.Team, unit.Category, unit.Unit, unit.Orders })
            {
                d.onValueChanged.AddPersistentListener(menu, "UpdateArmies");
            }
            foreach (InputField f in new[] { unit.Amount, unit.Space, unit.Rank })
            {
                f.onEndEdit.AddPersistentListener(menu, "UpdateArmies");
            }
            // Remove passes its own row, like RefreshUnitTypes above.
            Button("Remove", row, menu, "RemoveArmy", unit);
            unit.ArmyUi = (RectTransform)Rect("Army1", menu.MapSprite.transform);
            // The rectangle sits at (250, 150) on the 500 by 500 image and is tinted red at half
            // alpha, the same red as Team1's colour.
            unit.ArmyUi.anchoredPosition = new Vector2(250, 150);
            unit.ArmyUi.sizeDelta = new Vector2(500, 500);
            unit.ArmyUi.gameObject.AddComponent<Image>().color = new Color(1, 0, 0, 0.5f);
            menu.UnitUiList.Add(unit);

            // The unit editor: a base or custom unit, its stats, and save, delete and close.
            menu.AllUnitBrowse = Drop("AllUnits", custom);
            menu.AllUnitBrowse.onValueChanged.AddPersistentListener(menu, "LoadSelectUnit");
            menu.CustomUnitBrowse = Drop("CustomUnits", custom);
            menu.CustomUnitBrowse.onValueChanged.AddPersistentListener(menu, "LoadCustomUnit");
            menu.HealthInput = Stat("Health", custom, InputField.ContentType.IntegerNumber, menu);
            menu.DamageInput = Stat("Damage", custom, InputField.ContentType.IntegerNumber, menu);
            menu.AttackSpeedInput = Stat("AttackSpeed", custom, InputField.ContentType.DecimalNumber, menu);
            menu.AttackRange = Stat("Range", custom, InputField.ContentType.DecimalNumber, menu);
            menu.Impact = Stat("Impact", custom, InputField.ContentType.DecimalNumber, menu);
            menu.SplashAmount = Stat("Splash", custom, InputField.ContentType.IntegerNumber, menu);
            menu.SplashRadius = Stat("SplashRadius", custom, InputField.ContentType.IntegerNumber, menu);
            menu.Accuracy = Stat("Accuracy", custom, InputField.ContentType.DecimalNumber, menu);
            // This covers all eight stat fields. Each was built by Stat with text 0 and a
            // CheckInputValues call when editing ends.
            menu.InputsAboveZero = new[] { menu.HealthInput, menu.DamageInput, menu.AttackSpeedInput, menu.AttackRange, menu.Impact, menu.SplashAmount, menu.SplashRadius, menu.Accuracy };
            menu.IsRanged = Toggle("Ranged", custom, false);
            menu.ProjectileDrop = Drop("Projectile", custom);
            menu.CustomUnitSaveName = Field("Name", custom, InputField.ContentType.Standard, "");
            Button("Save", custom, menu, "SaveCustomUnit");
            Button("Delete", custom, menu, "DeleteCustomUnit");
            Button("Close", custom, custom.gameObject, "SetActive", false).onClick.AddPersistentListener(menu, "CloseCustomMenu");
            // The panel is hidden only after wiring, and the BattleMenu fields still point at its
            // controls.
            custom.gameObject.SetActive(false);

            // Settings: the overall preset (6 = custom), the five details, show FPS and volumes.
            menu.OverAllGraphics = Drop("Overall", settings, Levels);
            menu.OverAllGraphics.options.Add(new Dropdown.OptionData("Custom"));
            menu.OverAllGraphics.onValueChanged.AddPersistentListener(menu, "ChangeGraphics");
            menu.CharacterMeshDetail = Detail("Characters", settings, menu);
            menu.MaxBoneAnimators = Detail("Bones", settings, menu);
            menu.PostProcessing = Detail("Post", settings, menu);
            menu.EnvironmentDetail = Detail("Environment", settings, menu);
            menu.ShadowsAndLighting = Detail("Shadows", settings, menu);
            menu.ShowFps = Toggle("ShowFps", settings, false);
            // The toggle's listener passes a fixed 0 to CheckAllGraphics, unlike the detail
            // dropdowns wired in Detail.
            menu.ShowFps.onValueChanged.AddPersistentListener(menu, "CheckAllGraphics", 0);
            menu.MasterVol = Slider("MasterVol", settings);
            menu.MusicVol = Slider("MusicVol", settings);
            menu.MusicVol.onValueChanged.AddPersistentListener(menu, "ChangeMusicVolume");
            Button("Close", settings, settings.gameObject, "SetActive", false);
            settings.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each map preview is a 64 by 64 texture of one colour, named after the map.
        /// </summary>
        static MapListing.Map Map(string name, string scene, float size, Vector3 corner, Color color)
        {
            Texture2D image = Art.Texture(64, 64, color);
            image.name = name;
            return new MapListing.Map { MapName = name, SceneName = scene, TerrainSize = size, TerrainCorner = corner, MapImage = image };
        }

        /// <summary>
        /// The RectTransform is given to the constructor, so the object never has a plain
        /// Transform. SetParent with false keeps the local position, rotation and scale instead of
        /// adjusting them to hold the world position.
        /// </summary>
        static Transform Rect(string name, Transform parent)
        {
            Transform t = new GameObject(name, typeof(RectTransform)).transform;
            t.SetParent(parent, false);
            return t;
        }

        static AudioSource Music(string name, float seconds)
        {
            AudioSource source = Scenes.Object(name).AddComponent<AudioSource>();
            source.clip = Art.Sound(name, seconds);
            return source;
        }

        /// <summary>
        /// A null argument selects the no-argument listener, so null itself cannot be sent as an
        /// argument. The button is returned so callers can add more listeners.
        /// </summary>
        static Button Button(string name, Transform parent, Object target, string method, object argument = null)
        {
            Button button = Rect(name, parent).gameObject.AddComponent<Button>();
            if (argument == null)
            {
                button.onClick.AddPersistentListener(target, method);
            }
            else
            {
                button.onClick.AddPersistentListener(target, method, argument);
            }
            return button;
        }

        static Toggle Toggle(string name, Transform parent, bool on)
        {
            Toggle toggle = Rect(name, parent).gameObject.AddComponent<Toggle>();
            toggle.isOn = on;
            return toggle;
        }

        static Text Label(string name, Transform parent, string text)
        {
            Text label = Rect(name, parent).gameObject.AddComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// With no options the dropdown starts empty, as Category, Unit and the unit editor
        /// dropdowns do.
        /// </summary>
        static Dropdown Drop(string name, Transform parent, params string[] options)
        {
            Dropdown drop = Rect(name, parent).gameObject.AddComponent<Dropdown>();
            drop.AddOptions(new System.Collections.Generic.List<string>(options));
            return drop;
        }

        /// <summary>
        /// Each detail dropdown lists the six levels and calls CheckAllGraphics when its value
        /// changes.
        /// </summary>
        static Dropdown Detail(string name, Transform parent, BattleMenu menu)
        {
            Dropdown drop = Drop(name, parent, Levels);
            drop.onValueChanged.AddPersistentListener(menu, "CheckAllGraphics");
            return drop;
        }

        static InputField Field(string name, Transform parent, InputField.ContentType type, string text)
        {
            InputField field = Rect(name, parent).gameObject.AddComponent<InputField>();
            field.contentType = type;
            field.text = text;
            return field;
        }

        /// <summary>
        /// Stat fields start at 0 and call CheckInputValues when editing ends.
        /// </summary>
        static InputField Stat(string name, Transform parent, InputField.ContentType type, BattleMenu menu)
        {
            InputField field = Field(name, parent, type, "0");
            field.onEndEdit.AddPersistentListener(menu, "CheckInputValues");
            return field;
        }

        static Slider Slider(string name, Transform parent)
        {
            return Rect(name, parent).gameObject.AddComponent<Slider>();
        }
    }
}
