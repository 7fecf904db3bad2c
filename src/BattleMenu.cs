/*
 * Drives the pre-battle setup screen: it groups unit types into categories, lets the player place
 * and size army markers on a map image, edits and stores custom unit variants, keeps graphics and
 * audio preferences, and finally hands the chosen armies to the battle scene. Start loads saved
 * custom units before building the category list with UpdateUnitList, so custom variants can join
 * the dropdowns, and then restores the last battle from PlayerPrefs slot 0. Update keeps the row
 * inputs filled, totals troop counts, and redraws marker sizes whenever the static UpdateArmySizes
 * flag is raised. StartBattle turns every row into an ArmySpawnSettings in the static
 * ArmiesToSpawn list, sets static flags on other systems, saves the setup and loads the map's
 * scene asynchronously.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using System;
using UnityEngine.UI;

public class BattleMenu : MonoBehaviour
{
    /// <summary>
    /// Base-unit picker for the custom unit editor; option i is Armies[i], which LoadSelectUnit and
    /// SaveCustomUnit rely on.
    /// </summary>
    public Dropdown AllUnitBrowse;
    /// <summary>
    /// Saved custom variants picker; option 0 is "None" and option i from 1 up is AllCustom[i - 1].
    /// </summary>
    public Dropdown CustomUnitBrowse;
    public InputField HealthInput;
    public InputField DamageInput;
    public InputField AttackSpeedInput;
    public InputField AttackRange;
    public InputField Impact;
    public InputField SplashAmount;
    public InputField SplashRadius;
    /// <summary>
    /// Fields cleaned by CheckInputValues: empty text becomes "0" and negative integer or decimal
    /// values are raised to 0.
    /// </summary>
    public InputField[] InputsAboveZero;
    public Toggle IsRanged;
    public Dropdown ProjectileDrop;
    public InputField Accuracy;
    /// <summary>
    /// Projectile choices shown in ProjectileDrop in the same order, so a dropdown index is an
    /// index into this list; custom units find their projectile here by matching its asset name.
    /// </summary>
    public List<ProjectileSettings> AllProjectiles;

    /// <summary>
    /// Name under which SaveCustomUnit stores a variant; an existing variant with the same name is
    /// replaced.
    /// </summary>
    public InputField CustomUnitSaveName;
    /// <summary>
    /// Where the editor preview of a unit is placed and oriented.
    /// </summary>
    public Transform CharacterSpawnPos;
    public MapListing Maps;
    public Transform MainStart;
    public Button StartBattleButton;
    public Dropdown MapSelect;
    /// <summary>
    /// Filled in Start with one sprite per map, so index i matches Maps.Maps[i] and MapSelect
    /// option i.
    /// </summary>
    public List<Sprite> MapSprites;
    public Image MapSprite;
    /// <summary>
    /// Rebuilt from scratch by UpdateUnitList; each row's Category dropdown value indexes this list
    /// and its Unit dropdown value indexes that entry's Armies.
    /// </summary>
    public List<Unit> AllUnits;
    [System.Serializable]
    public class Unit
    {
        /// <summary>
        /// Compared by exact string with a unit's category to decide which entry it joins.
        /// </summary>
        public string Category;
        public List<MapArmy> Armies;
        public List<UnitCustom.CustomStats> CustomArmies;
    }
    public class MapArmy
    {
        /// <summary>
        /// For a custom entry this is the variant's base army (its ArmyOfficial), which also
        /// supplies the spacing used for marker size.
        /// </summary>
        public Army army;
        public bool IsCustom;
        public UnitCustom.CustomStats CustomArmy;
    }
    public Toggle EnableRts;
    public Toggle BloodVolumes;
    public Toggle MapBoundary;
    public Toggle NoGore;
    /// <summary>
    /// Map content that is scaled when zooming; it is briefly moved under Center so the scale
    /// pivots around Center.
    /// </summary>
    public RectTransform Zoom;
    public RectTransform Center;
    public Text PerformanceWarning;

    /// <summary>
    /// One UI row per army; RemoveArmy won't remove the last one, and Update, AddArmy and
    /// PrepareSpawnArmies read existing entries by index.
    /// </summary>
    public List<ParentUnitMenu> UnitUiList;
    /// <summary>
    /// Built-in unit types; their order sets category order in AllUnits and the indexes in
    /// AllUnitBrowse, and saved custom units are matched back to them by UnitName.
    /// </summary>
    public Army[] Armies;
    public int SelectedScene;
    /// <summary>
    /// When true, Start restores battle slot 0 from PlayerPrefs.
    /// </summary>
    public bool LoadPrevious = true;
    private AsyncOperation asyncLoad;
    public Text LoadPercent;
    public Image LoadBar;
    /// <summary>
    /// Set by StartBattle; while set, Update shows the scene-loading progress.
    /// </summary>
    bool loading;
    public GameObject LoadMusic;
    public Text DistanceMeasure;
    public Text ArmyCount;
    [System.Serializable]
    public class ArmySpawnSettings
    {
        /// <summary>
        /// Everything the battle scene needs for one army, filled per row in PrepareSpawnArmies;
        /// WorldPosition is in terrain coordinates and Rotation is the marker's z angle in degrees.
        /// </summary>
        public Army ArmyTospawn;
        public int Team;
        public int Amount;
        public int Orders;
        public Vector3 WorldPosition;
        public float Rotation;
        public float RankShape;
        public float Spacing;
        public bool IsCustom;
        public UnitCustom.CustomStats CustomUnit;
    }
    /// <summary>
    /// Raised by UI callbacks, map changes and row add or remove; Update clears it and recalculates
    /// every marker's size once.
    /// </summary>
    public static bool UpdateArmySizes;
    /// <summary>
    /// Sum of all rows' Amount values, recomputed each frame in Update and used by
    /// UpdateBattleSize.
    /// </summary>
    public static int TotalBattleSize;
    /// <summary>
    /// Graphics memory as reported by SystemInfo, in megabytes.
    /// </summary>
    public static int GpuMemory;
    public Transform MainCanv;
    public Transform IntroCredit;
    public Transform BattleMap;
    /// <summary>
    /// Static, so it keeps its value when this scene is loaded again after a battle; Start then
    /// opens straight on the battle setup instead of the intro.
    /// </summary>
    public static bool DidBattle=false;
    /// <summary>
    /// Category entries for built-in types pass false and null; custom entries pass their base army
    /// and their stats.
    /// </summary>
    private MapArmy NewArmy(Army army, bool IsCustom, UnitCustom.CustomStats customArmy)
    {
        return new MapArmy()
        {
            army = army,
            IsCustom = IsCustom,
            CustomArmy = customArmy

        };
    }
    /// <summary>
    /// Current map zoom factor, kept between 1.01 and one hundredth of the terrain size; Start sets
    /// it to 2.
    /// </summary>
    private float curzoom;
    /// <summary>
    /// Zoom last applied to Center; starting at 0 makes the first Update apply the zoom.
    /// </summary>
    private float lastzoom;
    /// <summary>
    /// Shared projectile settings whose BloodVolumeAdd is switched by the BloodVolumes toggle
    /// before a battle.
    /// </summary>
    public ProjectileSettings BloodVolumeSet;
    public AudioSource[] Musics;

    /// <summary>
    /// Stores the value under "musicvolume", which Start reads back, and applies it to every listed
    /// source.
    /// </summary>
    public void ChangeMusicVolume(float value)
    {
        PlayerPrefs.SetFloat("musicvolume", value);
        for(int i=0;i<Musics.Length;i++)
        {
            Musics[i].volume = value;
        }
    }

    /// <summary>
    /// Switches the preview image to the chosen map and raises UpdateArmySizes, since marker size
    /// depends on the map's terrain size.
    /// </summary>
    public void ChangeMapSelect()
    {
        SelectedScene = MapSelect.value;
        MapSprite.sprite = MapSprites[SelectedScene];
        UpdateArmySizes = true;
    }
    void InitAllUnitsDrop()
    {        
         AllUnitBrowse.options.Clear();
        for (int i = 0; i < Armies.Length; i++)
        {
            Dropdown.OptionData Opt = new Dropdown.OptionData();            
            Opt.text = Armies[i].BattleUnitSetting.UnitName;
            AllUnitBrowse.options.Add(Opt);    
        }
        AllUnitBrowse.RefreshShownValue();
    }
    void InitCustomUnitsDrop()
    {
        CustomUnitBrowse.options.Clear();
        Dropdown.OptionData OptNone = new Dropdown.OptionData();
        OptNone.text = "None";
        CustomUnitBrowse.options.Add(OptNone);
        for (int i = 0; i < AllCustom.Count; i++)
        {
            Dropdown.OptionData Opt = new Dropdown.OptionData();
            Opt.text = AllCustom[i].CustomUnitName;
            CustomUnitBrowse.options.Add(Opt);
        }
        CustomUnitBrowse.RefreshShownValue();
    }
    public List<UnitCustom.CustomStats> AllCustom;
    /// <summary>
    /// Turns each UI row into an ArmySpawnSettings, pushes the options into static fields of
    /// NavGrid, ThreadManager and FlyCam, saves the setup to slot 0 and computes a square area
    /// covering the armies.
    /// </summary>
    public void PrepareSpawnArmies()
    {
        // Static, so the list outlives this menu when the battle scene loads.
        ArmiesToSpawn = new List<ArmySpawnSettings>();

        NavGrid.DisableRts = !EnableRts.isOn;
        NavGrid.EnableRts = EnableRts.isOn;
        
        ThreadManager.NoGore = NoGore.isOn;
        if (BloodVolumes.isOn)
        {
            BloodVolumeSet.BloodVolumeAdd = 0.01f;
        }
        else
        {
            BloodVolumeSet.BloodVolumeAdd = 0.00f;
        }
        if (BloodVolumes.isOn)
        {
            BloodVolumeSet.BloodVolumeAdd = 0.01f;
        }else
        {
            BloodVolumeSet.BloodVolumeAdd = 0.00f;
        }
        for (int i = 0; i < UnitUiList.Count; i++)
        {
            // Spacing is parsed below, so an empty field is filled first.
            if (UnitUiList[i].Space.text == "") { UnitUiList[i].Space.text = "1"; }
            ArmySpawnSettings Army = new ArmySpawnSettings();            
            RectTransform armyUi = UnitUiList[i].ArmyUi;
            // The marker's anchored position on the map image is divided by the image width to get
            // a 0 to 1 fraction, scaled to terrain units and offset by the terrain corner; map y
            // becomes world z. Example: image width 1000, marker at (250, 500), TerrainSize 4000
            // gives (1000, 0, 2000) plus TerrainCorner.
            Vector3 SpawnPos = new Vector3(armyUi.anchoredPosition.x,0.0f,armyUi.anchoredPosition.y);
            Debug.Log(armyUi.anchoredPosition);
            float sizeOfField = MapSprite.rectTransform.sizeDelta.x;
            SpawnPos.x /= sizeOfField;
            SpawnPos.z /= sizeOfField;
            SpawnPos *= Maps.Maps[SelectedScene].TerrainSize;
            SpawnPos += Maps.Maps[SelectedScene].TerrainCorner;
            SpawnPos.y = 999.0f;
            Army.WorldPosition = SpawnPos;
            Army.Orders = UnitUiList[i].Orders.value;
            Army.Spacing = float.Parse(UnitUiList[i].Space.text);
            Army.RankShape = float.Parse(UnitUiList[i].Rank.text);
            Army.Rotation = armyUi.transform.eulerAngles.z;
            // The row's Category and Unit dropdown values index AllUnits and its Armies; for a
            // custom entry this yields its base army, and the custom stats are attached below.
            Army.ArmyTospawn = AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].army;
            Army.Team = UnitUiList[i].Team.value;
            Army.Amount = int.Parse(UnitUiList[i].Amount.text);
            if (AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].IsCustom)
            {
                Army.IsCustom = true;
                Army.CustomUnit = AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].CustomArmy;
            }
            ArmiesToSpawn.Add(Army);
        }
        DidBattle = true;
        // Saving here means the next return to the menu restores this exact setup through
        // LoadBattle(0).
        SaveBattle(0);
        
        // For every ordered pair of armies an estimate of the span needed to hold both plus margin
        // is made, and the largest wins. Example: two armies of 100, spacing 1, rank shape 1, 300
        // apart: the other army's half-extent is 10 * 0.5 * 1 * 1 = 5, TAdd is 5 * 0.8 = 4, so (5
        // + 300 + 4) * 2 + 500 = 1118, above the 800 floor.
        float farest = 0.0f;
        float next = 0.0f;
        float TAdd = 0.0f;
        Vector3 LowVector = Vector3.zero;
        for (int i = 0; i < ArmiesToSpawn.Count; i++)
        {
            // Half-extent of army i from the square root of its count, its spacing and the longer
            // side of its rank shape (the larger of the shape and its inverse), scaled by 0.8;
            // army i1 below uses the same estimate without the 0.8.
            TAdd = Mathf.Sqrt(ArmiesToSpawn[i].Amount) * 0.5f * ArmiesToSpawn[i].Spacing * (Mathf.Max(ArmiesToSpawn[i].RankShape, (1.0f / ArmiesToSpawn[i].RankShape)) * 0.8f);
                for (int i1 = 0; i1 < ArmiesToSpawn.Count; i1++)
            {
                if (i1 != i)
                {
                    next = Mathf.Sqrt(ArmiesToSpawn[i1].Amount) * 0.5f * ArmiesToSpawn[i1].Spacing * Mathf.Max(ArmiesToSpawn[i1].RankShape, (1.0f / ArmiesToSpawn[i1].RankShape));
                    next += Vector3.Distance(ArmiesToSpawn[i1].WorldPosition, ArmiesToSpawn[i].WorldPosition) + TAdd;
                    next *= 2.0f;
                        next += 500;
                    next = Mathf.Max(next, 800.0f);
                    if (next > farest)
                    {
                        farest = next;
                        Vector3 direction = ArmiesToSpawn[i1].WorldPosition - ArmiesToSpawn[i].WorldPosition;
                            // LowVector becomes the lower corner of a square of side farest
                            // centred on the midpoint of the winning pair; with a single army no
                            // pair exists, so farest stays 0 and LowVector stays zero.
                            LowVector = ArmiesToSpawn[i].WorldPosition + direction * 0.5f;                        
                        LowVector.x -= farest * 0.5f;
                        LowVector.z -= farest * 0.5f;
                    }
                }
            }
        }
        Debug.Log("Farthest is " + farest);
        // The MapBoundary toggle decides whether the nav grid is fitted to this square.
        NavGrid.FitGridToArmies = MapBoundary.isOn;
        NavGrid.GridCornerFit = LowVector;
        NavGrid.ArmyDistance = farest;
        FlyCam.PositionToArmy = true;
        // The camera starts at the first row's army.
        FlyCam.ArmyPosition = ArmiesToSpawn[0].WorldPosition;
    }
    public static bool InMainMenu;
    public void UpdateArmies()
    {
        UpdateArmySizes = true;
    }
    /// <summary>
    /// Order matters: custom units are loaded before UpdateUnitList so they join categories, and
    /// the unit list is built before LoadBattle so saved category and unit names can be found in
    /// the row dropdowns.
    /// </summary>
    void Start()
    {
        RefreshProjectiles();
        LoadCustomsFromDrive();
        InitCustomUnitsDrop();
        UpdateUnitList();
        InMainMenu = true;
        InitAllUnitsDrop();

        float MusicVolume = PlayerPrefs.GetFloat("musicvolume", 0.8f);
        MusicVol.value = MusicVolume;
        // The master slider shows the stored "vol" value multiplied by 1.2; with no stored value
        // it shows 1.2.
        MasterVol.value = PlayerPrefs.GetFloat("vol", 1.0f) * 1.2f;
        if (PlayerPrefs.GetInt("showfps", 0) > 0)
        {
            ShowFps.isOn = true;
        }
        else
        {
            ShowFps.isOn = false;
        }
        UEBSTwoLighting.DisplayFps = ShowFps.isOn;

        // A PlayerPrefs flag marks the first launch: then every graphics dropdown, its stored
        // preference and the Unity quality level are set to 3; later launches restore the stored
        // values instead.
        if (PlayerPrefs.GetInt("UEBSFIRSTLAUNCH", 0) == 0)
        {
            PlayerPrefs.SetInt("UEBSFIRSTLAUNCH", 1);
            Debug.Log("First time launch");
            FirstLaunch = true;
            int value = 3;
            OverAllGraphics.value = value;
            OverAllGraphics.RefreshShownValue();
            CharacterMeshDetail.value = value;
            CharacterMeshDetail.RefreshShownValue();
            MaxBoneAnimators.value = value;
            MaxBoneAnimators.RefreshShownValue();
            PostProcessing.value = value;
            PostProcessing.RefreshShownValue();
            EnvironmentDetail.value = value;
            EnvironmentDetail.RefreshShownValue();
            ShadowsAndLighting.value = value;
            ShadowsAndLighting.RefreshShownValue();

            PlayerPrefs.SetInt("overallgraphics", value);            
            PlayerPrefs.SetInt("charactergraphics", value);
            PlayerPrefs.SetInt("bonegraphics", value);
            Debug.Log("bones set to " + value);
            PlayerPrefs.SetInt("postgraphics", value);
            PlayerPrefs.SetInt("environmentgraphics", value);
            PlayerPrefs.SetInt("shadowsgraphics", value);
            QualitySettings.SetQualityLevel(value);
        }
        else
        {
            // The quality level follows the stored environment setting, as it does in
            // CheckAllGraphics.
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("environmentgraphics"));
            StopOverall = true;
            OverAllGraphics.value = PlayerPrefs.GetInt("overallgraphics");
            CharacterMeshDetail.value = PlayerPrefs.GetInt("charactergraphics");
            MaxBoneAnimators.value = PlayerPrefs.GetInt("bonegraphics");
            PostProcessing.value = PlayerPrefs.GetInt("postgraphics");
            EnvironmentDetail.value = PlayerPrefs.GetInt("environmentgraphics");
            ShadowsAndLighting.value = PlayerPrefs.GetInt("shadowsgraphics");
        }
        // Ready gates CheckAllGraphics; any call to it before this line does nothing.
        Ready = true;
        for(int i=0;i<Musics.Length;i++)
        {
            Musics[i].volume = MusicVolume;
        }

        curzoom = 2.0f;
        BattleMap.gameObject.SetActive(true);
        System.GC.Collect();
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // MapSelect option i is Maps.Maps[i]; ChangeMapSelect uses the option index as
        // SelectedScene.
        MapSelect.options.Clear();
        for (int i = 0; i < Maps.Maps.Count; i++)
        {
            Dropdown.OptionData Opt = new Dropdown.OptionData();
            Opt.text = Maps.Maps[i].MapName;
            MapSelect.options.Add(Opt);
        }
        MapSelect.RefreshShownValue();

        GpuMemory = SystemInfo.graphicsMemorySize;
        Debug.Log("gpu memory is " + GpuMemory);
        UpdateArmySizes = true;
        UpdateUnitList();        

        for (int i = 0; i < Maps.Maps.Count; i++)
        {
            // Each map's texture becomes a full-size sprite with a centre pivot and 100 pixels per
            // unit, appended in map order.
            Sprite NewSprite = Sprite.Create(Maps.Maps[i].MapImage, new Rect(0.0f, 0.0f,
                Maps.Maps[i].MapImage.width, Maps.Maps[i].MapImage.height),
                new Vector2(0.5f, 0.5f), 100.0f);

            MapSprites.Add(NewSprite);
        }
        MapSprite.sprite = MapSprites[0];
        ArmyCount.text = UnitUiList.Count + "";
        // LoadBattle may add rows and change the MapSelect value.
        if (LoadPrevious) {  LoadBattle(0); }

        // After a battle the setup screen opens directly; otherwise the intro credit is shown and
        // the map and main canvas stay hidden.
        if (DidBattle)
        {
            MainStart.gameObject.SetActive(false);
            MainCanv.gameObject.SetActive(true);
            IntroCredit.gameObject.SetActive(false);
            BattleMap.gameObject.SetActive(true);
        }
        else
        {
            MainCanv.gameObject.SetActive(false);
            IntroCredit.gameObject.SetActive(true);            
            BattleMap.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Returns the AllUnits index whose Category equals the army's category, appending a new empty
    /// category when none matches, so categories appear in the order their first army occurs in
    /// Armies. An army with an empty category is only logged and gets -1.
    /// </summary>
    int CheckCategory(Army army)
    {
        if (army.BattleUnitSetting.UnitCategory != "")
        {
            bool Found = false;
            for (int i = 0; i < AllUnits.Count; i++)
            {
                if (AllUnits[i].Category == army.BattleUnitSetting.UnitCategory)
                {
                    return i;
                }
            }
            if (!Found)
            {
                Unit NewCategory = new Unit();
                NewCategory.Category = army.BattleUnitSetting.UnitCategory;
                NewCategory.Armies = new List<MapArmy>();
                AllUnits.Add(NewCategory);
                return AllUnits.Count - 1;
            }
        }else
        {
            Debug.Log("Unit does not have a category");
        }

        return -1;

    }
    /// <summary>
    /// Unlike CheckCategory this never creates a category: a custom unit whose category isn't
    /// already used by some built-in army gets -1 and is left out of AllUnits, though it stays in
    /// AllCustom.
    /// </summary>
    int CheckCustomCategory(UnitCustom.CustomStats army)
    {
        if (army.CustomCategory != "")
        {
            for (int i = 0; i < AllUnits.Count; i++)
            {
                if (AllUnits[i].Category == army.CustomCategory)
                {
                    Debug.Log("adding to custom units");
                    return i;
                }
            }

        }
        
        return -1;

    }
    /// <summary>
    /// Rebuilds AllUnits entirely from Armies and then AllCustom, so within a category built-in
    /// entries come before custom ones, and then repopulates every row's dropdowns.
    /// </summary>
    public void UpdateUnitList()
    {
        AllUnits = new List<Unit>();

        for (int i = 0; i < Armies.Length; i++)
        {
            int Check = CheckCategory(Armies[i]);
            AllUnits[Check].Armies.Add(NewArmy(Armies[i],false,null));
        }

        for (int i = 0; i < AllCustom.Count; i++)
        {
            int Check = CheckCustomCategory(AllCustom[i]);
            if (Check >= 0)
            {
                AllUnits[Check].Armies.Add(NewArmy(AllCustom[i].ArmyOfficial,true,AllCustom[i]));
            }
        }
        RefreshUiList();
    }
    /// <summary>
    /// Each row's Category dropdown is refilled with category names in AllUnits order, then its
    /// Unit dropdown is refilled for whatever category it now selects.
    /// </summary>
    void RefreshUiList()
    {
       
        for (int i = 0; i < UnitUiList.Count; i++)
        {
            if (UnitUiList[i].Category.options != null)
            {
                UnitUiList[i].Category.ClearOptions();
            }

            for (int i1 = 0; i1 < AllUnits.Count; i1++)
            {
                Dropdown.OptionData Opt = new Dropdown.OptionData();
                Opt.text = AllUnits[i1].Category;
                UnitUiList[i].Category.options.Add(Opt);
                UnitUiList[i].Category.RefreshShownValue();
            }
            RefreshUnitTypes(UnitUiList[i]);
        }
       
    }
    /// <summary>
    /// Fills the row's Unit dropdown from the category its Category dropdown selects, showing the
    /// custom name for custom entries and the built-in UnitName otherwise; option index i is
    /// therefore AllUnits[Cat].Armies[i].
    /// </summary>
    public void RefreshUnitTypes(ParentUnitMenu Ui)
    {

        Ui.Unit.ClearOptions();
        int Cat = Ui.Category.value;
        for (int i = 0; i < AllUnits[Cat].Armies.Count; i++)
        {
            Dropdown.OptionData Option = new Dropdown.OptionData();
            if (AllUnits[Cat].Armies[i].IsCustom)
            {
                Option.text = AllUnits[Cat].Armies[i].CustomArmy.CustomUnitName;
            }else
            {
                Option.text = AllUnits[Cat].Armies[i].army.BattleUnitSetting.UnitName;
            }
            Ui.Unit.options.Add(Option);
            Ui.Unit.RefreshShownValue();
        }
        
    }
    /// <summary>
    /// Runs every frame: fills empty row inputs, totals troops, enables the start button only for
    /// mixed teams, handles scroll zoom, and applies pending marker resizes and loading progress.
    /// </summary>
    void Update()
    {

        // The start button is enabled only when some row's team differs from the first row's team;
        // with every row on one team, Double stays false.
        int LastTeam = UnitUiList[0].Team.value;
        bool Double = false;
        TotalBattleSize = 0;
        for (int i = 0; i < UnitUiList.Count; i++)
        {
            // Empty fields become "1" only when not being edited, so the player can clear a field
            // while typing.
            if (!UnitUiList[i].Space.isFocused)
            {if (UnitUiList[i].Space.text == "")
              {UnitUiList[i].Space.text = "1";}}
            if (!UnitUiList[i].Rank.isFocused)
            {if (UnitUiList[i].Rank.text == "")
              {UnitUiList[i].Rank.text = "1";}}
            if (!UnitUiList[i].Amount.isFocused)
            {if (UnitUiList[i].Amount.text == "")
              {UnitUiList[i].Amount.text = "1";}}
            // A field still being edited may be empty or hold only a minus sign; it counts as 0.
            int.TryParse(UnitUiList[i].Amount.text, out int amount);
            TotalBattleSize += amount;
            if (UnitUiList[i].Team.value != LastTeam)
            {
                Double = true;
            }
        }
        StartBattleButton.interactable = Double;

        // Each scroll step changes zoom by 10 percent of its current value, never below 1.01, and
        // the result is capped at TerrainSize * 0.01. Example: TerrainSize 4000 caps zoom at 40;
        // from 2.0 a scroll up gives 2.2.
        if (Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            curzoom = Mathf.Max(1.01f, curzoom + curzoom * 0.1f);
        }
        if (Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            curzoom = Mathf.Max(1.01f, curzoom - curzoom * 0.1f);
        }
        curzoom = Mathf.Min(Maps.Maps[SelectedScene].TerrainSize * 0.01f, curzoom);
        if (curzoom != lastzoom)
        {
            lastzoom = curzoom;
            // Assigning parent keeps world transforms, so while Zoom sits under Center, Center's
            // new scale resizes Zoom by the ratio of new to old Center scale around Center's
            // position, and Zoom keeps that world size after returning to its parent.
            var temp = Zoom.parent;
            Zoom.parent = Center;
            Center.localScale = new Vector3(curzoom, curzoom, curzoom);
            Zoom.parent = temp;
        }

        // Shows the terrain width visible at this zoom in km, rounded to two decimals: TerrainSize
        // 4000 at zoom 2 gives 4000 / 1.99 / 1000, shown as 2.01 km.
        DistanceMeasure.text = "<-  " +
            (Mathf.Round(Maps.Maps[SelectedScene].TerrainSize / (curzoom-0.01f) / 1000.0f*100.0f)*0.01f) + " km  ->";

       

        if (UpdateArmySizes)
        {
            UpdateArmySizes = false;
            for (int i = 0; i < UnitUiList.Count; i++)
            {
                // Rows with an empty field are skipped; Update fills those fields with "1" once
                // unfocused, and they are sized on a later resize.
                if (UnitUiList[i].Space.text != "" && UnitUiList[i].Rank.text != "")
                {
                    // Spacing below 1 is raised to 1 and written back to the field.
                    float space = float.Parse(UnitUiList[i].Space.text);
                    if (space < 1.0f)
                    {
                        space = 1.0f;
                        UnitUiList[i].Space.text = space + "";
                    }

                    // The same variable now holds the rank shape; values under 0.001 are replaced
                    // by 0.1, since CalculateArmySize divides by the rank.
                    space = float.Parse(UnitUiList[i].Rank.text);
                    if (space < 0.001)
                    {
                        Debug.Log("VALUE TOO LOW FOR RANK" + space);
                        space = 0.1f;
                        UnitUiList[i].Rank.text = space + "";
                    }
                    // Size uses the army of the selected entry, which for custom entries is their
                    // base army.
                    CalculateArmySize(UnitUiList[i].ArmyUi,
                        AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].army,
                        int.Parse(UnitUiList[i].Amount.text),
                        float.Parse(UnitUiList[i].Space.text),
                        float.Parse(UnitUiList[i].Rank.text));
                }
            }
        }
        if (loading && asyncLoad != null)
        {
            // Progress is shown with 9 percent added, and the bar with 0.09 added and capped at 1:
            // progress 0.9 shows "99%" and fills the bar to 0.99.
            LoadPercent.text = (Mathf.Round(asyncLoad.progress * 100.0f) + 9.0f) + "%";
            LoadBar.fillAmount = Mathf.Min(1.0f, (asyncLoad.progress + 0.09f));
        }
    }
  
    /// <summary>
    /// PrepareSpawnArmies must fill ArmiesToSpawn and the static flags before loading starts;
    /// LoadMusic is marked to survive the scene change.
    /// </summary>
    public void StartBattle()
    {
        PrepareSpawnArmies();
        DontDestroyOnLoad(LoadMusic);
        loading = true;
        asyncLoad = SceneManager.LoadSceneAsync(Maps.Maps[SelectedScene].SceneName);
    }
    /// <summary>
    /// The marker's base size is 500 * Rank by 500 / Rank, so its area doesn't depend on shape, and
    /// it is then scaled uniformly by the formation's span converted to map-image units. Example:
    /// image width 1000, TerrainSize 4000, 400 troops, army spacing 2, Space 1, Rank 1: TransAmount
    /// is 0.0005, SqrtSize is 20 * 2 * 0.0005 = 0.02, so the marker is 10 wide, a quarter of the 40
    /// terrain units. Each call also re-evaluates the performance warning.
    /// </summary>
    void CalculateArmySize(RectTransform UiAmry, Army RealArmy, int Amount, float Space, float Rank)
    {
        float TransAmount = MapSprite.rectTransform.sizeDelta.x / Maps.Maps[SelectedScene].TerrainSize / 500.0f;
        Debug.Log("Scale mult: " + TransAmount);
        float SqrtSize = Mathf.Sqrt(Amount) * RealArmy.Spacing * TransAmount * Space;
        UiAmry.sizeDelta = new Vector2(500.0f * Rank, 500.0f * (1.0f/Rank));
        UiAmry.localScale = new Vector3(SqrtSize, SqrtSize, SqrtSize);
        UpdateBattleSize();
    }
    /// <summary>
    /// Team colours by row index; a new row whose index is below Cols.Length - 1 takes its palette
    /// colour with alpha forced to 1, later rows get random colours.
    /// </summary>
    public Color[] Cols;
    /// <summary>
    /// Adds a row only while there are at most 17, so the list tops out at 18. The new row is a
    /// clone of the last one placed 0.49 of its height lower; its army marker is cloned from the
    /// marker the copied row references, put 50 units lower, and assigned to the new row.
    /// </summary>
    public void AddArmy()
    {
        if (UnitUiList.Count <= 17)
        {
            GameObject NewUnit = Instantiate(UnitUiList[UnitUiList.Count - 1].gameObject,
                UnitUiList[UnitUiList.Count - 1].transform.position, UnitUiList[UnitUiList.Count - 1].transform.rotation);
            NewUnit.transform.parent = UnitUiList[UnitUiList.Count - 1].transform.parent;

            RectTransform NewUiUnit = NewUnit.GetComponent<RectTransform>();
           
            NewUiUnit.position = UnitUiList[UnitUiList.Count - 1].GetComponent<RectTransform>().position;
            NewUiUnit.localScale = UnitUiList[UnitUiList.Count - 1].transform.localScale;
            NewUiUnit.localPosition = new Vector3(NewUiUnit.localPosition.x, NewUiUnit.localPosition.y - NewUiUnit.sizeDelta.y * 0.49f, NewUiUnit.position.z);
            UnitUiList.Add(NewUnit.GetComponent<ParentUnitMenu>());

            RectTransform NewArmyUi = UnitUiList[UnitUiList.Count - 1].ArmyUi;
            GameObject NewArmyInst = Instantiate(NewArmyUi.gameObject,
                NewArmyUi.transform.position, NewArmyUi.transform.rotation);
            NewArmyInst.transform.parent = NewArmyUi.parent;
                RectTransform NewUiInst = NewArmyInst.GetComponent<RectTransform>();
            NewUiInst.localScale = NewArmyUi.localScale;
            NewUiInst.position = new Vector3(NewArmyUi.position.x,NewArmyUi.position.y-50,NewArmyUi.position.z);
            NewUnit.GetComponent<ParentUnitMenu>().ArmyUi = NewUiInst;


            // Rebuilding the unit list refills the new row's dropdowns along with all the others.
            UpdateUnitList();
            ArmyCount.text = UnitUiList.Count + "";
            Image ImageTeam = UnitUiList[UnitUiList.Count - 1].Team.GetComponent<Image>();
            Color color = new Color();

            if (UnitUiList.Count - 1 < Cols.Length-1)
            {
                Cols[UnitUiList.Count - 1].a = 1.0f;
                color = Cols[UnitUiList.Count - 1];
            }else
            { 
                //color team
                color = new Color(Mathf.Min(1.0f,UnityEngine.Random.value + 0.1f), Mathf.Min(1.0f,UnityEngine.Random.value + 0.1f), Mathf.Min(1.0f,UnityEngine.Random.value + 0.1f), 1);
            // Random channels are Random.value + 0.1 capped at 1, so each lies between 0.1 and 1.
            // The loop makes up to Count passes; each pass compares the candidate with the team
            // colours of every earlier row, counting an RGBA distance under 0.1 as too close, and
            // draws a new colour when any is.
            if (UnitUiList.Count > 1)
            {
                    for (int i = 0; i < UnitUiList.Count; i++)
                    {
                        bool FixColor = false;
                        for (int i1 = 0; i1 < UnitUiList.Count - 1; i1++)
                        {
                            if (Vector4.Distance(color, UnitUiList[i1].Team.GetComponent<Image>().color) < 0.1f)
                            {
                                FixColor = true;
                                Debug.Log("Too close");
                            }
                        }
                        if (FixColor)
                        {
                            color = new Color(Mathf.Min(1.0f, UnityEngine.Random.value + 0.1f), Mathf.Min(1.0f, UnityEngine.Random.value + 0.1f), Mathf.Min(1.0f, UnityEngine.Random.value + 0.1f), 1);
                        }
                    }
            }            
            }

            // Spacing copied from the cloned row is raised to at least 1.
            float space = float.Parse(UnitUiList[UnitUiList.Count - 1].Space.text);
            if (space < 1.0f)
            {
                space = 1.0f;
            }
            UnitUiList[UnitUiList.Count - 1].Space.text = space + "";

            ImageTeam.color = color;

            // A second row is put on team 1 so the two rows face each other and Update enables the
            // start button.
            if (UnitUiList.Count == 2)
            { UnitUiList[UnitUiList.Count - 1].Team.value = 1; }

            // The marker takes the team colour but keeps its own alpha.
            UnitUiList[UnitUiList.Count - 1].ArmyUi.GetComponent<Image>().color = new Color(ImageTeam.color.r,
                ImageTeam.color.g,
                ImageTeam.color.b,
                UnitUiList[UnitUiList.Count - 1].ArmyUi.GetComponent<Image>().color.a);
            CalculateArmySize(NewUiInst,
                AllUnits[UnitUiList[UnitUiList.Count - 1].Category.value].Armies[UnitUiList[UnitUiList.Count - 1].Unit.value].army,
                int.Parse(UnitUiList[UnitUiList.Count - 1].Amount.text),
                float.Parse(UnitUiList[UnitUiList.Count - 1].Space.text),
                 float.Parse(UnitUiList[UnitUiList.Count - 1].Rank.text));
            UpdateArmySizes = true;
        }
    }
    /// <summary>
    /// The warning comes from the ratio of graphics memory above 900 MB (at least 1) to the troop
    /// total, plus 500000 when RTS mode is on; each lower threshold overwrites the message, so the
    /// lowest one passed wins. Example: 2000 MB and 500000 troops with RTS off give 1100 / 500000 =
    /// 0.0022, below 0.0035 and 0.0024 only, so "Poor" is shown.
    /// </summary>
    void UpdateBattleSize()
    {
        float PerformanceValue = Mathf.Max(1,GpuMemory-900);
        ThreadManager.NoGore = NoGore.isOn;
        Debug.Log("GPu memory is "+ GpuMemory);
        int RTSOFFSET = 0;
        if (EnableRts.isOn)
        {
            RTSOFFSET = 500000;
        }
        float PVA = PerformanceValue/((float)TotalBattleSize + RTSOFFSET);

        Debug.Log("Performance value is: " + PVA);
        PerformanceWarning.gameObject.SetActive(false);
        if (PVA < 0.0035f)
        {
            PerformanceWarning.gameObject.SetActive(true);
            PerformanceWarning.text = "Performance Warning: Moderately Slow.";        
        }
        if (PVA < 0.0024f)
        {
            PerformanceWarning.gameObject.SetActive(true);
            PerformanceWarning.text = "Performance Warning: Poor.";
        }
        if (PVA < 0.0014f)
        {
            PerformanceWarning.gameObject.SetActive(true);
            PerformanceWarning.text = "Performance Warning: Extremely Slow!";
        }
        if (PVA < 0.00096f)
        {
            PerformanceWarning.gameObject.SetActive(true);
            PerformanceWarning.text = "Performance Warning: Unplayable!";
        }
        if (PVA < 0.00058f)
        {
            PerformanceWarning.gameObject.SetActive(true);
            PerformanceWarning.text = "Performance Warning: No... Just No!";
        }
        if (PVA < 0.0004f)
        {
            PerformanceWarning.gameObject.SetActive(true);
            PerformanceWarning.text = "Performance Warning: After one hour, you might see one frame..";
        }
    }
    public void RemoveLastArmy()
    {
        RemoveArmy(UnitUiList[UnitUiList.Count - 1]);
    }
    /// <summary>
    /// The last remaining row is never removed. Removal destroys the row and its marker and moves
    /// every later row up by 0.49 of its height, undoing AddArmy's offset; UpdateArmySizes is
    /// raised even when nothing was removed.
    /// </summary>
    public void RemoveArmy(ParentUnitMenu Group)
    {
        if (UnitUiList.Count > 1)
        {
            int ID = GetIdArmy(Group);
            Destroy(UnitUiList[ID].ArmyUi.gameObject);
            Destroy(UnitUiList[ID].gameObject);            
            UnitUiList.RemoveAt(ID);
            ArmyCount.text = UnitUiList.Count + "";
            for (int i = ID; i < UnitUiList.Count; i++)
            {
                RectTransform Rect = UnitUiList[i].GetComponent<RectTransform>();
                Rect.localPosition = new Vector3(Rect.localPosition.x, Rect.localPosition.y + Rect.sizeDelta.y * 0.49f, Rect.position.z);
            }

            
        }
        UpdateArmySizes = true;

    }


    public void ExitGame()
    {
        Application.Quit();
    }
    /// <summary>
    /// Matches the row by reference; -1 when it isn't in UnitUiList.
    /// </summary>
    int GetIdArmy(ParentUnitMenu UiGroup)
    {
        for (int i = 0; i < UnitUiList.Count; i++)
        {
            if (UnitUiList[i] == UiGroup)
            {
                return i;
            }
        }
        return -1;

    }

    /// <summary>
    /// Writes battle slot b; keys join the slot number, a field name and the row index, so slot 0,
    /// row 2 spacing is "0Space2". Category and unit are stored both as index and as display name
    /// so LoadBattle can match by name.
    /// </summary>
    private void SaveBattle(int b)
    {
        if (NoGore.isOn)
        {
            PlayerPrefs.SetInt("NoGore", 1);
        }
        else
        {
            PlayerPrefs.SetInt("NoGore", 0);
        }
        PlayerPrefs.SetInt(b + "ArmyCount", UnitUiList.Count);
        PlayerPrefs.SetInt(b + "Map", MapSelect.value);
        for (int i = 0; i < UnitUiList.Count; i++)
        {


            PlayerPrefs.SetInt(b + "ArmyAmount" + i, int.Parse(UnitUiList[i].Amount.text));
            PlayerPrefs.SetInt(b + "Team" + i, UnitUiList[i].Team.value);
            PlayerPrefs.SetInt(b + "Category" + i, UnitUiList[i].Category.value);
            PlayerPrefs.SetString(b + "CategoryName" + i, UnitUiList[i].Category.options[UnitUiList[i].Category.value].text);
            PlayerPrefs.SetInt(b + "Unit" + i, UnitUiList[i].Unit.value);
            PlayerPrefs.SetString(b + "UnitName" + i, UnitUiList[i].Unit.options[UnitUiList[i].Unit.value].text);
            PlayerPrefs.SetFloat(b + "PosX" + i, UnitUiList[i].ArmyUi.anchoredPosition.x);
            PlayerPrefs.SetFloat(b + "PosY" + i, UnitUiList[i].ArmyUi.anchoredPosition.y);
            PlayerPrefs.SetFloat(b + "Rotation" + i, UnitUiList[i].ArmyUi.eulerAngles.z);
            PlayerPrefs.SetFloat(b + "Space" + i, float.Parse(UnitUiList[i].Space.text));
            PlayerPrefs.SetFloat(b + "Rank" + i, float.Parse(UnitUiList[i].Rank.text));
            PlayerPrefs.SetInt(b + "Orders" + i, UnitUiList[i].Orders.value);
            // RTS, blood and map-bound toggles are single settings written once per row;
            // LoadBattle also reads them per row, so the last row's values decide.
            if (EnableRts.isOn)
            {
                PlayerPrefs.SetInt(b + "RTSON" + i, 1);
            }
            else
            {
                PlayerPrefs.SetInt(b + "RTSON" + i, 0);
            }
            if (BloodVolumes.isOn)
            {
                PlayerPrefs.SetInt(b + "BLOODON" + i, 1);
            }
            else
            {
                PlayerPrefs.SetInt(b + "BLOODON" + i, 0);
            }
            if (MapBoundary.isOn)
            {
                PlayerPrefs.SetInt(b + "MapBounds" + i, 1);
            }else
            {
                PlayerPrefs.SetInt(b + "MapBounds" + i, 0);
            }
        }
    }

    /// <summary>
    /// Index of the first option whose text equals name, or -1.
    /// </summary>
    private int FindIdex(string name, Dropdown droplist)
    {
        for (int i = 0; i < droplist.options.Count; i++)
        {
            if (name == droplist.options[i].text)
            {
                return i;
            }
        }
        return -1;
    }
    public void SaveGore()
    {
        if (NoGore.isOn)
        {
            PlayerPrefs.SetInt("NoGore", 1);
        }
        else
        {
            PlayerPrefs.SetInt("NoGore", 0);
        }
    }
    /// <summary>
    /// Restores slot b into the UI. Rows are cloned first so there are Count of them, the existing
    /// row plus Count - 1 from AddArmy, then each row is filled in order.
    /// </summary>
    void LoadBattle(int b)
    {
        int Count = PlayerPrefs.GetInt(b + "ArmyCount", 0);

        MapSelect.value = PlayerPrefs.GetInt(b + "Map", 0);

        // NoGore is stored without a slot prefix, so every slot shares it.
        if (PlayerPrefs.GetInt("NoGore") > 0)
        {
            NoGore.isOn = true;
        }else
        {
            NoGore.isOn = false;
        }
        if (Count > 0)
        {
          
            
            for (int i = 1; i < Count; i++)
            {
                AddArmy();
            }

           

            for (int i = 0; i < Count; i++)
            {
                Vector2 v = Vector2.zero;
                Vector3 rot = UnitUiList[i].ArmyUi.eulerAngles;

                UnitUiList[i].Amount.text = PlayerPrefs.GetInt(b + "ArmyAmount" + i) + "";

                UnitUiList[i].Team.value = PlayerPrefs.GetInt(b + "Team" + i);
                string loadstring = PlayerPrefs.GetString(b + "CategoryName" + i) + "";

                // The stored name wins and is looked up in the row's current options; a name no
                // longer present leaves the dropdown as it is. The stored index is used only when
                // no name was saved.
                if (loadstring != "")
                {
                    Debug.Log("loaded string cat");
                    int FindedId = FindIdex(loadstring, UnitUiList[i].Category);
                    if (FindedId >= 0)
                    {
                        UnitUiList[i].Category.value = FindedId;
                    }
                }
                else
                {
                    UnitUiList[i].Category.value = PlayerPrefs.GetInt(b + "Category" + i);
                }
                loadstring = PlayerPrefs.GetString(b + "UnitName" + i) + "";
                if (loadstring != "")
                {
                    Debug.Log("loaded string unit");
                    int FindedId = FindIdex(loadstring, UnitUiList[i].Unit);
                    if (FindedId >= 0)
                    {
                        UnitUiList[i].Unit.value = FindedId;
                    }
                }
                else
                {
                    UnitUiList[i].Unit.value = PlayerPrefs.GetInt(b + "Unit" + i);
                }

                v.x = PlayerPrefs.GetFloat(b + "PosX" + i, 0.0f);
                v.y = PlayerPrefs.GetFloat(b + "PosY" + i, 0.0f);
                UnitUiList[i].ArmyUi.anchoredPosition = v;
                // Rotation falls back to the marker's current angle when no value was saved.
                rot.z = PlayerPrefs.GetFloat(b + "Rotation" + i, UnitUiList[i].ArmyUi.eulerAngles.z);
                UnitUiList[i].ArmyUi.eulerAngles = rot;
                UnitUiList[i].Space.text = PlayerPrefs.GetFloat(b + "Space" + i, 1) + "";
                UnitUiList[i].Rank.text = PlayerPrefs.GetFloat(b + "Rank" + i, 1) + "";
                UnitUiList[i].Orders.value = PlayerPrefs.GetInt(b + "Orders" + i, 0);
                // When no value was saved: RTS on, blood off, map bounds on.
                if (PlayerPrefs.GetInt(b+"RTSON"+i,1) > 0)
                {
                    EnableRts.isOn = true;
                }else
                {
                    EnableRts.isOn = false;
                }
                if (PlayerPrefs.GetInt(b + "BLOODON" + i, 0) > 0)
                {
                    BloodVolumes.isOn = true;
                }
                else
                {
                    BloodVolumes.isOn = false;
                }
                if (PlayerPrefs.GetInt(b + "MapBounds" + i, 1) > 0)
                {
                    MapBoundary.isOn = true;
                }else
                {
                    MapBoundary.isOn = false;
                }
            }
            
        }
    }
    /// <summary>
    /// Holds the armies built by the last PrepareSpawnArmies; static, so it is still readable after
    /// the scene change.
    /// </summary>
    public static List<ArmySpawnSettings> ArmiesToSpawn;
    public Slider MasterVol;
    public Slider MusicVol;

    public Dropdown OverAllGraphics;
    public Dropdown CharacterMeshDetail;
    public Dropdown MaxBoneAnimators;
    public Dropdown PostProcessing;
    public Dropdown EnvironmentDetail;
    public Dropdown ShadowsAndLighting;
    public Toggle ShowFps;

    /// <summary>
    /// Overall values below 6 are copied to every detail dropdown; value 6 leaves them alone. The
    /// quality level comes from the stored environment preference, not from the dropdown just set.
    /// The FPS toggle is stored and pushed to the display flag either way.
    /// </summary>
    public void ChangeGraphics(int Value)
    {
        PlayerPrefs.SetInt("overallgraphics", OverAllGraphics.value);
        if (OverAllGraphics.value < 6)
        {
            Debug.Log("Overall has been set");
            CharacterMeshDetail.value = OverAllGraphics.value;
            CharacterMeshDetail.RefreshShownValue();
            MaxBoneAnimators.value = OverAllGraphics.value;
            MaxBoneAnimators.RefreshShownValue();
            PostProcessing.value = OverAllGraphics.value;
            PostProcessing.RefreshShownValue();
            EnvironmentDetail.value = OverAllGraphics.value;
            EnvironmentDetail.RefreshShownValue();
            ShadowsAndLighting.value = OverAllGraphics.value;
            ShadowsAndLighting.RefreshShownValue();
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("environmentgraphics"));
        }
        if (ShowFps.isOn)
        {
            PlayerPrefs.SetInt("showfps", 1);
        }
        else
        {
            PlayerPrefs.SetInt("showfps", 0);
        }
        UEBSTwoLighting.DisplayFps = ShowFps.isOn;
    }

    /// <summary>
    /// Stores every detail dropdown and sets the quality level from EnvironmentDetail; when lvl
    /// differs from Overall, Overall is switched to 6, the value ChangeGraphics doesn't spread.
    /// Does nothing until Start sets Ready.
    /// </summary>
    public void CheckAllGraphics(int lvl)
    {
        if (Ready)
        {
            Debug.Log("Check all called");
            if (lvl != OverAllGraphics.value)
            {
                OverAllGraphics.value = 6;
            }
            PlayerPrefs.SetInt("charactergraphics", CharacterMeshDetail.value);
            PlayerPrefs.SetInt("bonegraphics", MaxBoneAnimators.value);
            Debug.Log("bones set to " + MaxBoneAnimators.value);
            PlayerPrefs.SetInt("postgraphics", PostProcessing.value);
            PlayerPrefs.SetInt("environmentgraphics", EnvironmentDetail.value);
            PlayerPrefs.SetInt("shadowsgraphics", ShadowsAndLighting.value);
            QualitySettings.SetQualityLevel(EnvironmentDetail.value);
            if (ShowFps.isOn)
            {
                PlayerPrefs.SetInt("showfps", 1);
            }
            else
            {
                PlayerPrefs.SetInt("showfps", 0);
            }
            UEBSTwoLighting.DisplayFps = ShowFps.isOn;
        }
    }
    public static bool FirstLaunch = false;
    void OnDestroy()
    {
        InMainMenu = false;
    }
    bool Ready = false;
    bool StopOverall;
    /// <summary>
    /// The first open creates a preview of the selected built-in unit; later opens show the
    /// existing preview again.
    /// </summary>
    public void OpenCustomMenu()
    {
        if (CurrentUnitEdit == null)
        {
            LoadSelectUnit(AllUnitBrowse.value);
        }else
        {
            CurrentUnitEdit.SetActive(true);
        }
    }
    /// <summary>
    /// Option i is AllProjectiles[i], labelled by asset name.
    /// </summary>
    void RefreshProjectiles()
    {
        ProjectileDrop.options = new List<Dropdown.OptionData>();
        for (int i = 0; i < AllProjectiles.Count; i++)
        {
            Dropdown.OptionData Opt = new Dropdown.OptionData();
            Opt.text = AllProjectiles[i].name;
            ProjectileDrop.options.Add(Opt);
        }
        ProjectileDrop.RefreshShownValue();
    }
    public void CloseCustomMenu()
    {
        if (CurrentUnitEdit != null)
        {
            CurrentUnitEdit.SetActive(false);
        }
    }
    /// <summary>
    /// Removes the custom unit whose name matches the selected option (option 0, "None", is
    /// ignored), resets both browse dropdowns to their first option and previews the first built-in
    /// unit. Afterwards the dropdown, PlayerPrefs and AllUnits are rebuilt whether or not anything
    /// was removed.
    /// </summary>
    public void DeleteCustomUnit()
    {
        if (CustomUnitBrowse.value > 0)
        {
            int id = CustomUnitBrowse.value;
            if (id > 0)
            {
                for (int i = 0; i < AllCustom.Count; i++)
                {
                    if (CustomUnitBrowse.options[id].text == AllCustom[i].CustomUnitName)
                    {
                        AllCustom.RemoveAt(i);
                        CustomUnitBrowse.value = 0;
                        CustomUnitBrowse.RefreshShownValue();
                        InitCustomUnitsDrop();
                        AllUnitBrowse.value = 0;
                        AllUnitBrowse.RefreshShownValue();
                        LoadSelectUnit(AllUnitBrowse.value);
                    }
                }
            }
        }
        InitCustomUnitsDrop();
        SaveCustomsToDrive();
        UpdateUnitList();
    }

    /// <summary>
    /// Fills the editor fields from a built-in unit; the attack speed field always shows 1 here.
    /// The projectile dropdown selects the entry with the same name, the last match when several
    /// share it.
    /// </summary>
    public void InitUnitStats(int unit)
    {
        Debug.Log("Filling in stats for " + Armies[unit].name);
        HealthInput.text = Armies[unit].MaxHealth + "";
        DamageInput.text = Armies[unit].Damage + "";
        AttackSpeedInput.text = 1 + "";
        AttackRange.text = Armies[unit].AttackRange + "";
        SplashAmount.text = Armies[unit].SplashDamage + "";
        SplashRadius.text = Armies[unit].SplashDamageArea + "";
        Impact.text = Armies[unit].HitForce + "";
        Accuracy.text = Armies[unit].Accuracy + "";
        ProjectileDrop.RefreshShownValue();
        if (Armies[unit].Projectile != null)
        {
            IsRanged.isOn = true;
            string name = Armies[unit].Projectile.name;
            for (int i = 0; i < AllProjectiles.Count; i++)
            {
                if (name == AllProjectiles[i].name)
                {
                    ProjectileDrop.value = i;
                    ProjectileDrop.RefreshShownValue();
                }
            }
        }else
        {
            IsRanged.isOn = false;
        }

    }
    /// <summary>
    /// Like InitUnitStats, but unit is an AllCustom index, not a dropdown index.
    /// </summary>
    public void InitCustomUnitStats(int unit)
    {
        Debug.Log("Filling in stats for " + AllCustom[unit].CustomUnitName);
        HealthInput.text = AllCustom[unit].Health + "";
        DamageInput.text = AllCustom[unit].Damage + "";
        AttackSpeedInput.text = AllCustom[unit].AttackSpeedMult + "";
        AttackRange.text = AllCustom[unit].AttackRange + "";
        SplashAmount.text = AllCustom[unit].SplashDamage + "";
        SplashRadius.text = AllCustom[unit].SplashRadius + "";
        Impact.text = AllCustom[unit].ImpaceForce + "";
        Accuracy.text = AllCustom[unit].Accuracy + "";
        ProjectileDrop.RefreshShownValue();
        if (AllCustom[unit].Projectile != null)
        {
            IsRanged.isOn = true;
            string name = AllCustom[unit].Projectile.name;
            for (int i = 0; i < AllProjectiles.Count; i++)
            {
                if (name == AllProjectiles[i].name)
                {
                    ProjectileDrop.value = i;
                    ProjectileDrop.RefreshShownValue();
                }
            }
        }else
        {
            IsRanged.isOn = false;
        }
      
       
    }
    public GameObject CurrentUnitEdit;
    /// <summary>
    /// Spawns the unit's prefab from Resources 100 units above the spawn point (subtracting
    /// Vector3.down raises y), keeps its EmptyPlayerAvatar object at the spawn point with
    /// CharacterRenderer3 disabled, and destroys the spawned root. Units with GridSpace above 1 are
    /// shrunk by GridSpace * 0.7: GridSpace 2 divides the scale by 1.4.
    /// </summary>
    public void LoadSelectUnit(int unit)
    {
        if (CurrentUnitEdit != null)
        {
            Destroy(CurrentUnitEdit);
        }
        Debug.Log("Loading unit " + Armies[unit].PrefabName);
        CurrentUnitEdit = Instantiate(Resources.Load(Armies[unit].PrefabName) as GameObject);
        CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
        CurrentUnitEdit.transform.position -= Vector3.down * 100;
        GameObject old = CurrentUnitEdit;
        CurrentUnitEdit = CurrentUnitEdit.GetComponent<CharacterRenderer3>().EmptyPlayerAvatar.gameObject;
        CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
        CurrentUnitEdit.transform.rotation = CharacterSpawnPos.rotation;
        CurrentUnitEdit.SetActive(true);

        CurrentUnitEdit.GetComponent<CharacterRenderer3>().enabled = false;
        Destroy(old);
        if (Armies[unit].GridSpace > 1)
        {
            CurrentUnitEdit.transform.localScale /= Armies[unit].GridSpace * 0.7f;
            CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
        }
        InitUnitStats(unit);
    }


    /// <summary>
    /// unit is a CustomUnitBrowse index: option 0 does nothing and the others map to AllCustom[unit
    /// - 1]. After building the preview as LoadSelectUnit does, it selects the base army in
    /// AllUnitBrowse by reference and fills the name and stats.
    /// </summary>
    public void LoadCustomUnit(int unit)
    {
        if (unit > 0)
        {
            unit--;
            if (CurrentUnitEdit != null)
            {
                Destroy(CurrentUnitEdit);
            }
            Debug.Log("Loading unit " + AllCustom[unit].ArmyOfficial.PrefabName);
            CurrentUnitEdit = Instantiate(Resources.Load(AllCustom[unit].ArmyOfficial.PrefabName) as GameObject);
            CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
            CurrentUnitEdit.transform.position -= Vector3.down * 100;
            GameObject old = CurrentUnitEdit;
            CurrentUnitEdit = CurrentUnitEdit.GetComponent<CharacterRenderer3>().EmptyPlayerAvatar.gameObject;
            CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
            CurrentUnitEdit.transform.rotation = CharacterSpawnPos.rotation;
            CurrentUnitEdit.SetActive(true);

            CurrentUnitEdit.GetComponent<CharacterRenderer3>().enabled = false;
            Destroy(old);
            if (AllCustom[unit].ArmyOfficial.GridSpace > 1)
            {
                CurrentUnitEdit.transform.localScale /= (AllCustom[unit].ArmyOfficial.GridSpace * 0.7f);
                CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
            }
            for (int i = 0; i < Armies.Length; i++)
            {
                if (AllCustom[unit].ArmyOfficial == Armies[i])
                {
                    AllUnitBrowse.value = i;
                }
            }
            CustomUnitSaveName.text = AllCustom[unit].CustomUnitName;
            InitCustomUnitStats(unit);
        }
    }


    /// <summary>
    /// Empty fields become "0"; fields typed as integer or decimal are parsed and negatives set to
    /// 0; other content types keep their text.
    /// </summary>
    public void CheckInputValues()
    {
        for (int i = 0; i < InputsAboveZero.Length; i++)
        {
            if (InputsAboveZero[i].text == "")
            {
                InputsAboveZero[i].text = "0";
            }
            else
            {
                if (InputsAboveZero[i].contentType == InputField.ContentType.IntegerNumber)
                {

                    int val = int.Parse(InputsAboveZero[i].text);
                    if (val < 0)
                    {
                        val = 0;
                    }
                    InputsAboveZero[i].text = val + "";
                }
                if (InputsAboveZero[i].contentType == InputField.ContentType.DecimalNumber)
                {
                    float val = float.Parse(InputsAboveZero[i].text);
                    if (val < 0.0f)
                    {
                        val = 0.0f;
                    }
                    InputsAboveZero[i].text = val + "";
                }
            }
        }
    }
    /// <summary>
    /// Builds a variant from the editor: base type from AllUnitBrowse, category "Custom",
    /// projectile only when ranged. A variant with an existing name replaces it (the last match
    /// when several share it); otherwise it is appended. Then the dropdown, PlayerPrefs and
    /// AllUnits are refreshed.
    /// </summary>
    public void SaveCustomUnit()
    {
        Debug.Log("saving custom..");
        UnitCustom.CustomStats NewCustom = new UnitCustom.CustomStats();
        NewCustom.ArmyIndex = AllUnitBrowse.value;
        NewCustom.ArmyOfficial = Armies[NewCustom.ArmyIndex];
        NewCustom.Health = int.Parse(HealthInput.text);
        NewCustom.Damage = int.Parse(DamageInput.text);
        NewCustom.AttackSpeedMult = float.Parse(AttackSpeedInput.text);
        NewCustom.CustomUnitName = CustomUnitSaveName.text;
        NewCustom.CustomCategory = "Custom";
        NewCustom.AttackRange = float.Parse(AttackRange.text);
        NewCustom.ImpaceForce = float.Parse(Impact.text);
        NewCustom.SplashDamage = int.Parse(SplashAmount.text);
        NewCustom.SplashRadius = int.Parse(SplashRadius.text);
        NewCustom.ArmyUnitName = Armies[NewCustom.ArmyIndex].BattleUnitSetting.UnitName;
        NewCustom.ArmyUnitCat = Armies[NewCustom.ArmyIndex].BattleUnitSetting.UnitCategory;
        NewCustom.IsRanged = IsRanged.isOn;
        NewCustom.Accuracy = float.Parse(Accuracy.text);
        if (NewCustom.IsRanged)
        {
            NewCustom.Projectile = AllProjectiles[ProjectileDrop.value];
        }
        int Found = -1;
        if (AllCustom.Count > 0)
        {
            for (int i = 0; i < AllCustom.Count; i++)
            {

                if (AllCustom[i].CustomUnitName == NewCustom.CustomUnitName)
                {
                    Found = i;
                }
            }
        }
        if (Found >= 0)
        {
            AllCustom[Found] = NewCustom;
        }
        else { AllCustom.Add(NewCustom); }
        Debug.Log("save done..");
        Debug.Log("Update list done");
        InitCustomUnitsDrop();
        SaveCustomsToDrive();
        UpdateUnitList();
    }
    /// <summary>
    /// Writes each variant under keys made of its list index and a field name, with the total under
    /// "CustomCounts"; keys past the count are left in place, but LoadCustomsFromDrive reads only
    /// up to the count. The base unit is stored by name and category, not by index.
    /// </summary>
    void SaveCustomsToDrive()
    {
        PlayerPrefs.SetInt("CustomCounts", AllCustom.Count);
        for (int i = 0; i < AllCustom.Count; i++)
        {
            PlayerPrefs.SetString(i + "CustomName", AllCustom[i].CustomUnitName);
            PlayerPrefs.SetString(i + "CustomArmyCat", AllCustom[i].ArmyUnitCat);
            PlayerPrefs.SetString(i + "CustomArmyUnit", AllCustom[i].ArmyUnitName);
            PlayerPrefs.SetString(i + "CustomCat", AllCustom[i].CustomCategory);
            
            PlayerPrefs.SetInt(i + "CustomHealth", AllCustom[i].Health);
            PlayerPrefs.SetInt(i + "CustomDamage", AllCustom[i].Damage);
            PlayerPrefs.SetFloat(i + "CustomAtRange", AllCustom[i].AttackRange);
            PlayerPrefs.SetFloat(i + "CustomAtSpeed", AllCustom[i].AttackSpeedMult);
            PlayerPrefs.SetFloat(i + "CustomAccuracy", AllCustom[i].Accuracy);
            if (AllCustom[i].IsRanged)
            {
                PlayerPrefs.SetInt(i + "CustomIsRanged", 1);
            }
            else
            {
                PlayerPrefs.SetInt(i + "CustomIsRanged", 0);
            }
            PlayerPrefs.SetFloat(i + "CustomImpact", AllCustom[i].ImpaceForce);
            // A ranged unit loaded without its projectile (its name no longer found) saves none.
            if (AllCustom[i].IsRanged && AllCustom[i].Projectile != null)
            {
                PlayerPrefs.SetString(i + "CustomProjectile", AllCustom[i].Projectile.name);
            }
            else
            {
                PlayerPrefs.SetString(i + "CustomProjectile", "");
            }
            PlayerPrefs.SetInt(i + "CustomSplashDmg", AllCustom[i].SplashDamage);
            PlayerPrefs.SetInt(i + "CustomSplashRad", AllCustom[i].SplashRadius);

        }


    }

    /// <summary>
    /// First built-in unit with that UnitName, or -1 when none.
    /// </summary>
    int GetArmyIndexByName(string name)
    {
        for (int i = 0; i < Armies.Length; i++)
        {
            if (Armies[i].BattleUnitSetting.UnitName == name)
            {
                return i;
            }
        }
        return -1;
    }
    int GetProjIndexByName(string name)
    {
        for (int i = 0; i < AllProjectiles.Count; i++)
        {
            if (AllProjectiles[i].name == name)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Rebuilds AllCustom from PlayerPrefs. Entries whose saved base-unit name matches no built-in
    /// unit are skipped, so the list can come back shorter and the next save renumbers the keys.
    /// Missing values fall back to defaults such as damage 10, range 2 and attack speed 1.
    /// </summary>
    void LoadCustomsFromDrive()
    {
        int count = PlayerPrefs.GetInt("CustomCounts", 0);
        AllCustom = new List<UnitCustom.CustomStats>();
        for (int i = 0; i < count; i++)
        {
            UnitCustom.CustomStats Load = new UnitCustom.CustomStats();
            string loadname = PlayerPrefs.GetString(i + "CustomArmyUnit", "");
            if (loadname != "")
            {
                int FindID = GetArmyIndexByName(loadname);
                if (FindID >= 0 && FindID < Armies.Length)
                {
                    Debug.Log("loading army " + Armies[FindID].name);
                    Load.CustomUnitName = PlayerPrefs.GetString(i + "CustomName", "Not found");
                    Load.ArmyOfficial = Armies[FindID];
                    Load.ArmyUnitCat = Load.ArmyOfficial.BattleUnitSetting.UnitCategory;
                    Load.ArmyUnitName = Load.ArmyOfficial.BattleUnitSetting.UnitName;
                    Load.Health = PlayerPrefs.GetInt(i + "CustomHealth", 0);
                    Load.Damage = PlayerPrefs.GetInt(i + "CustomDamage", 10);
                    Load.AttackRange = PlayerPrefs.GetFloat(i + "CustomAtRange", 2.0f);
                    Load.AttackSpeedMult = PlayerPrefs.GetFloat(i + "CustomAtSpeed", 1.0f);


                    // Accuracy and projectile are read only for ranged variants, with accuracy
                    // defaulting to 80; a projectile name not found in AllProjectiles leaves
                    // Projectile unset.
                    if (PlayerPrefs.GetInt(i + "CustomIsRanged") > 0)
                    {
                        Load.IsRanged = true;
                        Load.Accuracy = PlayerPrefs.GetFloat(i + "CustomAccuracy", 80.0f);
                        int Find = GetProjIndexByName(PlayerPrefs.GetString(i + "CustomProjectile", ""));
                        if (Find >= 0 && Find < AllProjectiles.Count)
                        {
                            Load.Projectile = AllProjectiles[Find];
                        }
                    }
                    Load.ImpaceForce = PlayerPrefs.GetFloat(i + "CustomImpact", 0);

                    Load.SplashDamage = PlayerPrefs.GetInt(i + "CustomSplashDmg", 0);
                    Load.SplashRadius = PlayerPrefs.GetInt(i + "CustomSplashRad", 0);

                    Load.CustomCategory = PlayerPrefs.GetString(i + "CustomCat", "Custom");
                    AllCustom.Add(Load);
                }
            }

        }
    }
}
