using UnityEngine;

// The dungeon part of the home scene, built when build mode loads its view: the layout with the dig, mesh, build
// and turn controllers, the camera, a scene object per building (with the floating timers of the library, heart
// and training room), the dig and building popups, the centre-screen messages and the device pointer. Prefabs
// sit under an inactive root.
public static class DungeonScene
{
    public static void Build()
    {
        GameObject old = GameObject.Find("Dungeon");
        // Destroy takes effect at the end of the frame, so until then the old "Dungeon" still
        // exists alongside the new one and can still be found by name.
        if (old != null) Object.Destroy(old);
        // the floating timers over the old dungeon's buildings go with it
        FloatingUIController.ClearAll();
        // This is made before the load so the build jobs added below go into a fresh manager and
        // not into one left by an earlier build.
        GameManager.JobManager = new JobManager();
        GameObject buildings = null, prefabs = null;

        // The loop after this call reads `buildings`, and the handler reads `buildings` and
        // `prefabs`; both are only set inside this callback, so the callback must have run by the
        // time LoadScene returns.
        Engine.LoadScene(() =>
        {
            GameObject dungeon = new GameObject("Dungeon");
            prefabs = Program.Child(dungeon, "Prefabs");
            // Everything under this root stays inactive, so the templates neither draw nor update,
            // and their components do not wake until a copy is activated.
            prefabs.SetActive(false);
            foreach (string creature in GameManager.CoreData.creatures)
                Resources.Add("Creatures/" + creature, Program.Child(prefabs, creature));

            dungeon.AddComponent<DungeonLayoutController>();
            // the home's army, imps and immortals stand in the dungeon (its own creature manager)
            Program.Child(dungeon, "Creatures").AddComponent<CreatureSpawnControllerBuild>();
            DigController dig = dungeon.AddComponent<DigController>();
            dig.DigTag = DigTagPrefab(prefabs);
            dig.TutorialDigTag = Program.Child(prefabs, "TutorialDigTag").AddComponent<DigTag>();
            foreach (string effect in new[] { "DigEffect", "FillEffect", "GoldVfx", "StoneVfx", "GemVfx" })
                typeof(DigController).GetField(effect).SetValue(dig, Program.Child(prefabs, effect));
            DungeonMeshController mesh = dungeon.AddComponent<DungeonMeshController>();
            FillMesh(mesh);
            dungeon.AddComponent<BuildManager>();
            BuildController build = dungeon.AddComponent<BuildController>();
            build.Arrows = Program.Child(dungeon, "SelectionArrows").AddComponent<SelectionArrows>();
            build.Arrows.gameObject.SetActive(false);
            dungeon.AddComponent<TurnController>();
            dungeon.AddComponent<DungeonPointer>();
            Program.Child(dungeon, "Effects").AddComponent<EffectController>();

            DungeonTileType[,] rocks = GameManager.DungeonData.rocks;
            CameraController camera = Program.Child(dungeon, "Camera").AddComponent<CameraController>();
            // The camera aims at the middle of the grid. For a 40x30 rocks array that is (20, 0,
            // 15): the first dimension runs along x and the second along z.
            camera.LookAt = new Vector3(rocks.GetLength(0) * 0.5f, 0f, rocks.GetLength(1) * 0.5f);

            buildings = Program.Child(dungeon, "Buildings");
            foreach (DungeonData.Building record in GameManager.DungeonData.buildings)
                BuildingObject(buildings, prefabs, record);

            BuildUIController ui = BuildUIController.Instance;
            GameObject uiRoot = GameObject.Find("UI Root") ?? new GameObject("UI Root");
            // the popups are the dungeon's: ones made before (an earlier build, a blank start) are replaced
            foreach (MonoBehaviour popup in new MonoBehaviour[] { ui.DigInfo, ui.UnitInfo, ui.UnitInfoWindow })
                if (popup != null) Object.Destroy(popup.gameObject);
            ui.DigInfo = DigInfoPopup(uiRoot);
            ui.UnitInfo = UnitInfoPopup(uiRoot);
            ui.UnitInfoWindow = UnitInfoWindow(uiRoot);
            // The message object is made only once. It hangs under the UI root, not "Dungeon", so
            // it outlives rebuilds.
            if (Object.FindObjectOfType(typeof(CenterScreenMessage)) == null)
            {
                GameObject messages = Program.Child(uiRoot, "CenterScreenMessage");
                messages.AddComponent<CenterScreenMessage>().MessageLabel = Program.Widget<UILabel>(messages, "MessageLabel");
            }
        });

        // The layout made its buildings when it woke: each scene object takes its building, and a building
        // still under construction gets its build job. A building placed later gets its scene object then.
        foreach (Building building in GameManager.Layout.Buildings)
        {
            // The name looked up here must match the one BuildingObject gives ("type x y"), so
            // Layout's Type and Tile have to agree with the record's type, x and y.
            SetUp(buildings.transform.Find(building.Type + " " + building.Tile.x + " " + building.Tile.y), building);
            if (building.BuildStartTime > 0)
                GameManager.JobManager.AddBuildJob(building);
        }
        // Later buildings get their scene object under this build's root and take the same name
        // scheme as the records.
        GameManager.Layout.BuildingAdded += building => SetUp(BuildingObject(buildings, prefabs, building.BuildingData).transform, building);
    }

    static void SetUp(Transform go, Building building)
    {
        go.GetComponent<BuildingController>().SetBuilding(building);
        building.BuildingMeshController = go.gameObject.AddComponent<BuildingMeshController>();
        building.BuildingMeshController.Position = building.Tile;
    }

    // The flag on a tagged cube, with the dig timer floating over it (it finds the job at its tile).
    static DigTag DigTagPrefab(GameObject prefabs)
    {
        DigTag tag = Program.Child(prefabs, "DigTag").AddComponent<DigTag>();
        tag.SelectedIndicator = Program.Child(tag.gameObject, "SelectedIndicator");
        tag.SelectedIndicator.SetActive(false);
        JobTimer(tag.gameObject);
        return tag;
    }

    // The timer over a dig or build job: fill bar, time left, the accelerate icon after a rush; a tap selects the job.
    static DigTimerController JobTimer(GameObject parent)
    {
        DigTimerController timer = Program.Child(parent, "JobTimer").AddComponent<DigTimerController>();
        timer.Foreground = Program.Widget<UISprite>(timer.gameObject, "Foreground");
        timer.Label = Program.Widget<UILabel>(timer.gameObject, "Label");
        timer.AccelerateIcon = Program.Child(timer.gameObject, "AccelerateIcon");
        timer.AccelerateSprite = timer.AccelerateIcon.AddComponent<UISprite>();
        timer.AccelerateSprite.spriteName = "icon_accelerate";
        timer.AccelerateIcon.SetActive(false);
        return timer;
    }

    // An 8x8 atlas: one cell a tile type, in the order of DungeonTileType.
    static void FillMesh(DungeonMeshController mesh)
    {
        mesh.PatchWidth = 4;
        mesh.PatchHeight = 4;
        Texture2D atlas = new Texture2D(512, 512) { name = "tunnel_atlas" };
        mesh.WallMeshes = new WallMeshes { TunnelMaterial = new Material { name = "Tunnel", mainTexture = atlas } };
        mesh.TerrainShader = new Material { name = "Terrain" };
        mesh.TerrainShaderUnlit = new Material { name = "TerrainUnlit" };
        mesh.ShadowMaterial = new Material { name = "Shadow" };
        mesh.TileTextureList = new System.Collections.Generic.List<TileTexture>();
        foreach (DungeonTileType type in System.Enum.GetValues(typeof(DungeonTileType)))
            mesh.TileTextureList.Add(new TileTexture { type = type, xCoord = (int)type % 8, yCoord = (int)type / 8 });
    }

    // A building's scene object with its job timer; the library, heart and training room carry their floating timer.
    static GameObject BuildingObject(GameObject parent, GameObject prefabs, DungeonData.Building record)
    {
        GameObject go = Program.Child(parent, record.type + " " + record.x + " " + record.y);
        BuildingController controller = go.AddComponent<BuildingController>();
        controller.JobTimer = JobTimer(go).gameObject;
        controller.LevelIndicator = Program.Child(go, "LevelIndicator");
        // The badge follows the setting as it stands when the object is made.
        controller.LevelIndicator.SetActive(GameSettingsWindow.LevelBadges);
        controller.ResourceIcon = Program.Child(go, "ResourceIcon");
        controller.ResourceIcon.SetActive(false);
        switch (record.type)
        {
            case "library": go.AddComponent<ResearchTimerController>().Prefab = TimerPrefab<ResearchTimer>(prefabs, "ResearchTimer"); break;
            case "dungeon_heart": go.AddComponent<SummonTimerController>().Prefab = TimerPrefab<SummonTimer>(prefabs, "SummonTimer"); break;
            case "training_room": go.AddComponent<TrainTimerController>().Prefab = TimerPrefab<TrainTimer>(prefabs, "TrainTimer"); break;
        }
        return go;
    }

    static T TimerPrefab<T>(GameObject prefabs, string name) where T : SecondaryTimer
    {
        GameObject go = Program.Child(prefabs, name);
        go.AddComponent<UIPanel>();
        T timer = go.AddComponent<T>();
        timer.FloatingController = go.AddComponent<FloatingUIController>();
        timer.IconBackground = Program.Widget<UISprite>(go, "IconBackground");
        timer.Icon = Program.Widget<UISprite>(go, "Icon");
        timer.Slider = Program.Widget<UISlider>(go, "Slider");
        timer.Text = Program.Widget<UILabel>(go, "Text");
        return timer;
    }

    // The dig-tag popup: tile kind, rush (with its gem cost), cancel, and the rush countdown with its cancel.
    static DigInfo DigInfoPopup(GameObject uiRoot)
    {
        GameObject go = Program.Child(uiRoot, "DigInfo");
        DigInfo info = go.AddComponent<DigInfo>();
        info.Label = Program.Widget<UILabel>(go, "Label");
        info.ButtonGrid = Program.Child(go, "ButtonGrid").AddComponent<UIGrid>();
        info.RushButton = Program.Message(info.ButtonGrid.gameObject, "RushButton", go, "OnRushClicked");
        info.CostLabel = Program.Widget<UILabel>(info.RushButton, "CostLabel");
        info.CancelButton = Program.Message(info.ButtonGrid.gameObject, "CancelButton", go, "OnCancelClicked");
        info.CancelRushButton = Program.Message(info.ButtonGrid.gameObject, "CancelRushButton", go, "OnCancelRushClicked");
        info.RushTimer = Program.Child(go, "RushTimer");
        info.RushTimerSlider = info.RushTimer.AddComponent<UISlider>();
        go.SetActive(false);
        return info;
    }

    static readonly string[][] s_unitButtons =
    {
        new[] { "Upgrade", "OnUpgradeClicked" }, new[] { "Rush", "OnRushClicked" }, new[] { "CancelRush", "OnCancelRushClicked" },
        new[] { "Library", "OnLibraryClicked" }, new[] { "Cancel", "OnCancelClicked" }, new[] { "TrainingRoom", "OnTrainClicked" },
        new[] { "Traps", "OnTrapsClicked" }, new[] { "Immortals", "OnImmortalsClicked" }, new[] { "WithdrawTroops", "OnWithdrawTroopsClicked" },
        new[] { "GuildLair", "OnGuildLairClicked" }, new[] { "Info", "OnInfoClicked" }, new[] { "Summon", "OnSummonClicked" },
        new[] { "Rearm", "OnRearmClicked" }, new[] { "RearmAll", "OnRearmAllClicked" }, new[] { "Bolster", "OnBolsterClicked" },
    };

    // The building popup: name and level, and one slot per button (UnitInfo shows or hides the slot).
    static UnitInfo UnitInfoPopup(GameObject uiRoot)
    {
        GameObject go = Program.Child(uiRoot, "UnitInfo");
        UnitInfo info = go.AddComponent<UnitInfo>();
        info.UnitName = Program.Child(go, "UnitName").AddComponent<NameAndLevelDisplay>();
        info.UnitName.NameGroup = Program.Child(info.UnitName.gameObject, "NameGroup");
        info.UnitName.UnitName = Program.Widget<UILabel>(info.UnitName.NameGroup, "Name");
        info.UnitName.LevelGroup = Program.Child(info.UnitName.gameObject, "LevelGroup");
        info.UnitName.UnitLevel = Program.Widget<UILabel>(info.UnitName.LevelGroup, "Level");
        info.ButtonGrid = Program.Child(go, "ButtonGrid").AddComponent<UIGrid>();
        foreach (string[] button in s_unitButtons)
        {
            GameObject slot = Program.Child(info.ButtonGrid.gameObject, button[0]);
            GameObject b = Program.Message(slot, button[0] + "Button", go, button[1]);
            if (button[0] == "Upgrade") b.AddComponent<UpgradeButton>().Description = Program.Widget<UILabel>(b, "Description");
            if (button[0] == "Rearm" || button[0] == "RearmAll") b.AddComponent<RearmButton>();
            // UnitInfo needs a public field named after the slot plus "Button" (for example
            // "RearmAllButton"). The field gets the button object's UIButton.
            typeof(UnitInfo).GetField(button[0] + "Button").SetValue(info, b.GetComponent<UIButton>());
        }
        // This must come after the loop, because RushButton is only set by the loop's reflection.
        info.RushCost = Program.Widget<UILabel>(info.RushButton.gameObject, "RushCost");
        info.RushTimer = Program.Child(go, "RushTimer");
        info.RushTimerSlider = info.RushTimer.AddComponent<UISlider>();
        go.SetActive(false);
        return info;
    }

    // The building detail window; its close button goes back through the back key.
    static UnitInfoWindow UnitInfoWindow(GameObject uiRoot)
    {
        GameObject go = Program.Child(uiRoot, "UnitInfoWindow");
        UnitInfoWindow window = go.AddComponent<UnitInfoWindow>();
        window.PositionTween = go.AddComponent<TweenPosition>();
        window.BuildingInfo = Program.Child(go, "BuildingInfo").AddComponent<BuildingInfoDisplay>();
        foreach (string field in new[] { "NameLabel", "LevelLabel", "HitPointsLabel", "DescriptionLabel" })
            typeof(BuildingInfoDisplay).GetField(field).SetValue(window.BuildingInfo, Program.Widget<UILabel>(window.BuildingInfo.gameObject, field));
        // The message goes to the BuildingInfo object itself, not to the window.
        Program.Message(window.BuildingInfo.gameObject, "CloseButton", window.BuildingInfo.gameObject, "OnCloseClicked");
        window.ContentPanel = Program.Child(go, "ContentPanel").AddComponent<UIPanel>();
        window.ContentPanel.gameObject.AddComponent<UIPanelStretch>();
        go.SetActive(false);
        return window;
    }
}

// The device pointer on the dungeon. Host `touch x z` presses at (x, z): that is tile (x, z), handed to
// InputController at the tile's screen position. A press becomes a hold once it lasts c_holdSeconds or leaves
// its first tile (a drag); a release before that is a tap.
public class DungeonPointer : MonoBehaviour
{
    private const float c_holdSeconds = 0.5f;

    private bool m_pressed;
    private bool m_holding;
    private bool m_moved;
    private float m_pressTime;
    private Vector2 m_screenPos;

    private static Vector2 ScreenPos(Vector3 pointer)
    {
        // The pointer's y carries the tile's z. Flooring maps 3.7 to tile 3 and -0.2 to tile -1.
        return InputController.TileToScreenPos(new IntVector2(Mathf.FloorToInt(pointer.x), Mathf.FloorToInt(pointer.y)));
    }

    private void Update()
    {
        // A new press returns at once, so a press and a hold never begin in the same frame.
        if (Input.GetMouseButtonDown(0))
        {
            m_pressed = true;
            m_holding = m_moved = false;
            m_pressTime = Time.time;
            m_screenPos = ScreenPos(Input.mousePosition);
            return;
        }
        if (!m_pressed)
            return;
        // Positions are snapped to tiles, so moving inside one tile never counts as a drag.
        Vector2 pos = ScreenPos(Input.mousePosition);
        if (Input.GetMouseButton(0))
        {
            // Time.time is scaled time, so with timeScale at 0 a still press never turns into a
            // hold by time. The hold is reported at the press position, before any move.
            if (!m_holding && (Time.time - m_pressTime >= c_holdSeconds || pos != m_screenPos))
            {
                m_holding = true;
                InputController.Hold(m_screenPos);
            }
            if (m_holding && pos != m_screenPos)
            {
                // The delta is measured from the last reported tile. The last argument is true
                // only for the first move of a hold.
                InputController.Move(pos, new Vector2(pos.x - m_screenPos.x, pos.y - m_screenPos.y), !m_moved);
                m_moved = true;
                // The next delta is measured from here.
                m_screenPos = pos;
            }
        }
        else
        {
            m_pressed = false;
            // A release ends a hold. Otherwise it is a tap at the tile first pressed.
            if (m_holding)
                InputController.End();
            else
                InputController.Tap(m_screenPos);
        }
    }
}
