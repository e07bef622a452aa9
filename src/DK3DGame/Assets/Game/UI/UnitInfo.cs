/*
 * Shows the action panel for a selected building: a name and level display, plus a grid of buttons
 * whose visibility Refresh derives from the building's type, tier, build state, system switches
 * and any running rush countdown. SetUnit binds the building and moves subscriptions onto it. The
 * building's upgrade and cancel events, player gold and stone, available workers, cube state and
 * guild changes all call Refresh. A rush either accelerates the job at the building's tile at once
 * or sets m_rushTimer, which Update counts down to the same acceleration. After each layout pass
 * the grid is centred, and at the end of the frame BuildUIController repositions the panel.
 */
using System.Collections;
using System.Collections.Generic;
using Dungeons;
using UnityEngine;

using BuildingData = ManifestData.Building;
using System;

public class UnitInfo : MonoBehaviour
{
    public NameAndLevelDisplay UnitName;

    public UIGrid ButtonGrid;
    public UIButton UpgradeButton;
    public UIButton RushButton;
    public UIButton CancelRushButton;
    public UIButton LibraryButton;
    public UIButton CancelButton;
    public UIButton TrainingRoomButton;
    public UIButton TrapsButton;
    public UIButton ImmortalsButton;
    public UIButton WithdrawTroopsButton;
    public UIButton GuildLairButton;
    public UIButton InfoButton;
    public UIButton SummonButton;
    public UIButton RearmButton;
    public UIButton RearmAllButton;
    public UIButton BolsterButton;
    public Color EnoughResourceColor;
    public Color NotEnoughResourceColor;

    public UIPanel Panel;
    public TweenAlpha PanelTween;

    public GameObject RushTimer;
    public UISlider RushTimerSlider;
    public UILabel RushCost;

    public float UnitNameRushOffset = 50f;

    private Building m_unit;
    private float m_rushTimer;
    /// <summary>
    /// Resting height of the name display, captured once in Awake, so the rush offset is always
    /// applied from a fixed base and never accumulates.
    /// </summary>
    private float m_unitNameStartingHeight;

    /// <summary>
    /// The number format is looked up once, when the component is created, and reused by
    /// RushCostText.
    /// </summary>
    private string RUSH_COST_FORMAT = StringTables.Ui["GENERIC_NUMBER_FORMAT"];

    private void Awake()
    {
        m_unitNameStartingHeight = UnitName.transform.localPosition.y;
    }

    private void Update()
    {
        RushCost.text = RushCostText;
        if (IsRushCancelTimerShowing)
        {
            m_rushTimer -= Time.deltaTime;

            // Crossing zero commits the rush; RushBuilding also zeroes the timer, so it fires
            // once.
            if (!IsRushCancelTimerShowing)
            {
                RushBuilding();
            }
            else
            {
                RushTimerSlider.sliderValue = m_rushTimer / GameManager.CoreData.rush_timer_s;
            }
        }
    }

    private void OnEnable()
    {
        RegisterForUnitEvents(true);
        // Each enable replays the fade-in and rebuilds the buttons for the current building.
        Reveal();
        Refresh();
    }

    private void OnDisable()
    {
        RegisterForUnitEvents(false);
        if (IsRushCancelTimerShowing)
        {
            // Refresh is skipped here because the panel is going inactive.
            StopRushCancelTimer(false);
        }
    }

    public void SetUnit(Building building)
    {
        // Switching buildings drops a pending rush; rebinding the same building keeps the
        // countdown running.
        if (m_unit != building && IsRushCancelTimerShowing)
        {
            StopRushCancelTimer();
        }

        RegisterForUnitEvents(false);
        m_unit = building;
        RegisterForUnitEvents(true);
        Refresh();
    }

    private void OnUpgradeClicked()
    {
        if (m_unit == null)
        {
            return;
        }

        // Upgrading needs building data for the next tier; when GetBuildingData returns null for
        // Tier + 1, the click does nothing.
        BuildingData nextData = GameManager.CoreData.GetBuildingData(m_unit.Type, m_unit.Tier + 1);

        if (nextData == null)
        {
            return;
        }

        BuildUIController.OpenUpgradeWindowClicked(m_unit);
    }

    private void OnRushClicked()
    {
        if (GameManager.CurrentPlayer == null)
        {
            return;
        }

        // A build_start_time of 0 means no build or upgrade is under way, so there is nothing to
        // rush.
        if (m_unit == null || m_unit.BuildingData.build_start_time == 0L)
        {
            return;
        }

        // GetRushCost returns 0 when no job sits on the building's tile.
        uint rushCost = GetRushCost();
        if (rushCost > GameManager.CurrentPlayer.gems)
        {
            DialogWindow.ShowGemsPrompt();
            return;
        }

        if (DkUtil.ShouldShowRushCancelTimer(rushCost))
        {
            StartRushCancelTimer();
        }
        else
        {
            RushBuilding();
        }
    }

    private void OnCancelRushClicked()
    {
        StopRushCancelTimer();
    }

    private void OnInfoClicked()
    {
        BuildingController controller = m_unit.BuildingController;
        AudioController.PostEvent(controller.Audio.InfoButtonClicked);
        BuildUIController.ShowUnitInfoWindow(controller);
    }

    private void OnLibraryClicked()
    {
        BuildUIController.OpenLibraryClicked();
    }

    private void OnCancelClicked()
    {
        if (m_unit.BuildingData.build_start_time == 0)
        {
            return;
        }

        // Tier -1 marks a building still under construction. Its cancel type depends on the
        // currency it was paid in: Dreadstones map to BUILD_CRYPT, and anything else maps to
        // BUILD_TRAP. TryCancelJob is handed over as the callback to run.
        if (m_unit.Tier == -1)
        {
            DkUtil.NotifyCancelJob(
                TryCancelJob,
                m_unit.Cost.currencyType == ResourceMeter.Resource.Dreadstones ?
                DkUtil.CanceledJobType.BUILD_CRYPT : DkUtil.CanceledJobType.BUILD_TRAP);
        }
        else
        {
            DkUtil.NotifyCancelJob(TryCancelJob, DkUtil.CanceledJobType.UPGRADE);
        }
    }

    private void OnTrainClicked()
    {
        BuildUIController.OpenTrainingRoomClicked();
    }

    private void OnImmortalsClicked()
    {
        BuildUIController.OpenImmortalsClicked();
    }

    private void OnSummonClicked()
    {
        BuildUIController.OpenSummonClicked();
    }

    private void OnTrapsClicked()
    {
        BuildUIController.OpenTrapShopClicked();
    }

    private void OnGuildLairClicked()
    {
        BuildUIController.OpenGuildClicked();
    }

    private void OnWithdrawTroopsClicked()
    {
        BuildUIController.OpenWithdrawTroopsClicked();
    }

    private void OnRearmClicked()
    {
        if (m_unit == null)
        {
            return;
        }

        BuildingData data = GameManager.CoreData.GetBuildingData(m_unit.Type, m_unit.Tier);
        int rearm_cost = data.gold_rearm_cost;

        // If we don't have enough resources, Notify them that they're about to buy some
        if (!DkUtil.NotifyPurchaseMoreResources(new Currency(rearm_cost, ResourceMeter.Resource.Gold),
            delegate
            {
                GameManager.BuildManager.RearmTrap(m_unit);
            }))
        {
            GameManager.BuildManager.RearmTrap(m_unit);
        }

        Refresh();
    }

    private void OnRearmAllClicked()
    {
        BuildUIController.OpenRearmAllWindowClicked();
        Refresh();
    }

    private void OnBolsterClicked()
    {
        BuildUIController.OpenBolsterClicked(m_unit);
    }

    #region Unit
    /// <summary>
    /// Registering reads CurrentPlayer, JobManager and Layout directly, whereas unregistering
    /// checks each for null first. Building events are only touched when a building is bound.
    /// </summary>
    private void RegisterForUnitEvents(bool register)
    {
        if (register)
        {
            if (m_unit != null)
            {
                m_unit.OnUpgrading += Refresh;
                m_unit.OnUpgraded += Refresh;
                m_unit.Canceled += BuildingCanceled;
            }

            GameManager.CurrentPlayer.GoldChanged += ResourcesChanged;
            GameManager.CurrentPlayer.StoneChanged += ResourcesChanged;

            GameManager.JobManager.AvailableWorkersChanged += WorkersChanged;
            GameManager.Layout.CubeStateChanged += OnCubeStateChanged;
            GuildWindow.GuildChanged += Refresh;
        }
        else
        {
            if (m_unit != null)
            {
                m_unit.OnUpgrading -= Refresh;
                m_unit.OnUpgraded -= Refresh;
                m_unit.Canceled -= BuildingCanceled;
            }

            if (GameManager.CurrentPlayer != null)
            {
                GameManager.CurrentPlayer.GoldChanged -= ResourcesChanged;
                GameManager.CurrentPlayer.StoneChanged -= ResourcesChanged;
            }

            if (GameManager.JobManager != null)
            {
                GameManager.JobManager.AvailableWorkersChanged -= WorkersChanged;
            }

            if (GameManager.Layout != null)
            {
                GameManager.Layout.CubeStateChanged -= OnCubeStateChanged;
            }

            GuildWindow.GuildChanged -= Refresh;
        }
    }

    private bool IsRushCancelTimerShowing
    {
        get { return m_rushTimer > 0f; }
    }

    /// <summary>
    /// Passing false sets the countdown without rebuilding the buttons.
    /// </summary>
    private void StartRushCancelTimer(bool isRefresh = true)
    {
        m_rushTimer = GameManager.CoreData.rush_timer_s;
        if (isRefresh)
        {
            Refresh();
        }
    }

    private void StopRushCancelTimer(bool isRefresh = true)
    {
        m_rushTimer = 0;
        if (isRefresh)
        {
            Refresh();
        }
    }

    private void TryCancelJob()
    {
        // The cancel is routed through the refund-capacity notification, which receives CancelJob
        // as its callback.
        DkUtil.NotifyRefundExceedsCapacity(CancelJob, m_unit);
    }

    private void CancelJob()
    {
        // focus camera back on dungeon heart
        if (m_unit.Tier == -1)
        {
            // A building still under construction is deselected before it is cancelled.
            GameManager.BuildController.SelectBuilding(null);
        }

        GameManager.BuildManager.CancelBuilding(m_unit);
    }

    public void Refresh()
    {
        if (m_unit == null || GameManager.Layout == null)
        {
            return;
        }

        BuildingData nextData = GameManager.CoreData.GetBuildingData(m_unit.Type, m_unit.Tier + 1);
        bool shouldAllowUpgrade = nextData != null;
        bool isRushCancelTimerShowing = IsRushCancelTimerShowing;
        bool isBuilding = m_unit.Tier == -1;
        bool hasBuildStartTime = m_unit.BuildStartTime > 0;
        bool isHeart = m_unit.Type.Equals("dungeon_heart",
            System.StringComparison.OrdinalIgnoreCase);
        bool isLibrary = m_unit.Type.Equals("library",
            System.StringComparison.OrdinalIgnoreCase);
        bool isTrainingRoom = m_unit.Type.Equals("training_room",
            System.StringComparison.OrdinalIgnoreCase);
        bool isWorkshop = m_unit.Type.Equals("workshop",
            System.StringComparison.OrdinalIgnoreCase);
        bool isGuardpost = m_unit.Type.Equals("guard_post",
            System.StringComparison.OrdinalIgnoreCase);
        bool isGuildLair = m_unit.Type.Equals("guild_lair",
            System.StringComparison.OrdinalIgnoreCase);
        bool isConsumable = m_unit.IsConsumable;
        bool isConsumedTrap = m_unit.IsConsumedTrap;

        // Dungeon heart will be unclaimed when opened and show "upgrade" button
        if (shouldAllowUpgrade)
        {
            // A claimable building other than the heart can be upgraded only if the large path
            // grid has a path to it from the dungeon heart's tile without burrowing.
            if (m_unit.IsTypeClaimable && !isHeart)
            {
                IntVector2 playerTile = GameManager.Layout.GetDungeonHeart().Tile;
                shouldAllowUpgrade = GameManager.Layout.LargePathGrid.HasPath(
                    playerTile, m_unit.Tile, true, DungeonPathGrid.CanBurrow.DISALLOW_BURROW);
            }
        }
        // Upgrade is hidden during a countdown, during a build or upgrade in progress, and while
        // the building is under construction.
        bool showUpgradeButton = shouldAllowUpgrade && !(isRushCancelTimerShowing || hasBuildStartTime || isBuilding);

        ActivateButton(UpgradeButton, showUpgradeButton);
        if (showUpgradeButton)
        {
            UpgradeButton upgradeButton = UpgradeButton.GetComponent<UpgradeButton>();
            upgradeButton.SetUnit(m_unit);
        }

        bool showRearmButton = false;
        bool showRearmAllButton = false;
        // Rearm button
        if (DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.REARM_TRAPS))
        {
            showRearmButton = isConsumedTrap;
            if (showRearmButton)
            {
                RearmButton rearmButton = RearmButton.GetComponent<RearmButton>();
                rearmButton.SetUnit(m_unit);
            }

            // Rearm All button
            if (isConsumable || isWorkshop)
            {
                // Rearm All appears on consumable buildings and workshops only when rearming
                // everything would cost more than zero gold.
                int rearmAllCost = GameManager.Layout.RearmAllTrapsCost();
                showRearmAllButton = rearmAllCost > 0;
                if (showRearmAllButton)
                {
                    RearmButton rearmAllButton = RearmAllButton.GetComponent<RearmButton>();
                    rearmAllButton.SetGoldCost(rearmAllCost);
                }
            }
        }

        // Bolster button
        bool hasBolsterResource = false;
        // This reduces to: the type is not claimable, or it has reached tier 1 or higher. Bolster
        // then needs a primary or secondary bolster type other than BOLSTER_NONE.
        if (!DkUtil.IsTypeClaimable(m_unit.Type) ||
            (DkUtil.IsTypeClaimable(m_unit.Type) && m_unit.Tier >= 1))
        {
            TieredBuildingData data = GameManager.CoreData.GetTieredBuildingData(m_unit.Type);
            hasBolsterResource = data.primary_imp_bolster_type != BolsterType.BOLSTER_NONE;
            hasBolsterResource = hasBolsterResource || (data.secondary_imp_bolster_type != BolsterType.BOLSTER_NONE);
        }

        // Cancel is also hidden during the main tutorial.
        ActivateButton(CancelButton, hasBuildStartTime && !isRushCancelTimerShowing && !DkUtil.InMainTutorial);
        ActivateButton(InfoButton, !(isRushCancelTimerShowing || hasBuildStartTime || isBuilding));
        ActivateButton(RushButton, hasBuildStartTime && !isRushCancelTimerShowing);
        ActivateButton(CancelRushButton, isRushCancelTimerShowing);
        ActivateButton(LibraryButton, isLibrary && !(isRushCancelTimerShowing || isBuilding));
        ActivateButton(TrainingRoomButton, isTrainingRoom && !(isRushCancelTimerShowing || isBuilding));
        ActivateButton(TrapsButton, isWorkshop && !(isRushCancelTimerShowing || isBuilding));
        ActivateButton(ImmortalsButton, isGuardpost && !(isRushCancelTimerShowing || isBuilding));
        ActivateButton(WithdrawTroopsButton, isGuildLair && !isRushCancelTimerShowing
            && !isBuilding && GameManager.GuildData.IsInGuild() && 
            DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.GUILDS));
        ActivateButton(GuildLairButton, isGuildLair && !(isRushCancelTimerShowing || isBuilding));
        // Summon depends only on being the heart and on no countdown running, not on construction
        // state.
        ActivateButton(SummonButton, isHeart && !isRushCancelTimerShowing);
        ActivateButton(RearmButton, showRearmButton);
        ActivateButton(RearmAllButton, showRearmAllButton);
        ActivateButton(BolsterButton, hasBolsterResource && !(isRushCancelTimerShowing || isBuilding));

        RepositionButtons();

        RushTimer.SetActive(isRushCancelTimerShowing);
        // The cost is refreshed here only while a build is in progress; Update also rewrites it
        // every frame.
        if (hasBuildStartTime)
        {
            RushCost.text = RushCostText;
        }

        UnitName.UpdateLabel(m_unit);

        // Rush button offsets Name label
        Vector3 localPosition = UnitName.transform.localPosition;
        // The name display is raised by UnitNameRushOffset while the countdown bar is visible, and
        // returned to its resting height otherwise.
        if (isRushCancelTimerShowing)
        {
            localPosition.y = m_unitNameStartingHeight + UnitNameRushOffset;
        }
        else
        {
            localPosition.y = m_unitNameStartingHeight;
        }
        UnitName.transform.localPosition = localPosition;
    }

    private void BuildingCanceled(Building building, bool removeBuilding)
    {
        Refresh();
        // When the cancellation removes the building, the whole info panel is hidden.
        if (removeBuilding)
        {
            BuildUIController.HideUnitInfo();
        }
    }

    private void ResourcesChanged(uint value)
    {
        Refresh();
    }

    private void WorkersChanged(int value)
    {
        Refresh();
    }

    private void ActivateButton(UIButton button, bool active)
    {
        if (button != null)
        {
            // the UIButton's transform's parent is the button's parent transform
            button.transform.parent.gameObject.SetActive(active);
        }
    }

    private void Reveal()
    {
        if (PanelTween != null)
        {
            PanelTween.enabled = true;
            // Resetting before playing restarts the alpha tween from its beginning on every
            // enable.
            PanelTween.Reset();

            PanelTween.Play(true);
        }
    }

    private void RushBuilding()
    {
        if (m_unit != null)
        {
            GameManager.JobManager.AccelerateJob(m_unit.Tile);
            // Zeroing also clears a slightly negative timer left behind by Update, so no countdown
            // appears to be showing.
            m_rushTimer = 0f;
            if (DkUtil.InMainTutorial)
            {
                // During the main tutorial, the building is deselected after a rush.
                GameManager.BuildController.SelectBuilding(null);
            }
        }
    }

    private uint GetRushCost()
    {
        if (m_unit != null)
        {
            // The cost comes from whichever job sits on the building's tile.
            Job job = GameManager.JobManager.GetJobAt(m_unit.Tile);
            if (job != null)
            {
                return job.RushGems();
            }
        }
        return 0;
    }

    void OnCubeStateChanged(DungeonCube cube)
    {
        Refresh();
    }

    void RepositionButtons()
    {
        Transform buttonTransform = ButtonGrid.transform;
        if (buttonTransform.childCount == 0)
        {
            return;
        }

        ButtonGrid.Reposition();

        List<Transform> list = new List<Transform>();
        foreach (Transform child in buttonTransform)
        {
            if (child.gameObject.activeSelf)
            {
                list.Add(child);
            }
        }
        list.Sort(UIGrid.SortByName);

        // Mathf.Max keeps the offset at zero when no buttons are active. For example, 4 active
        // buttons with cellWidth 80 shift the grid to x = -120, centring it.
        float width = Mathf.Max(0, (list.Count - 1)) * ButtonGrid.cellWidth * 0.5f;
        Vector3 position = buttonTransform.localPosition;
        position.x = -width;
        buttonTransform.localPosition = position;

        // The panel reposition waits for the end of the frame, after this frame's button and grid
        // changes.
        StartCoroutine(RepositionNextFrame());
    }
    IEnumerator RepositionNextFrame()
    {
        yield return new WaitForEndOfFrame();
        BuildUIController.RepositionUnitInfo();
    }

    string RushCostText
    {
        // StringTables.NumberFormat is passed as the format provider for the cached rush cost
        // format.
        get { return string.Format(StringTables.NumberFormat, RUSH_COST_FORMAT, GetRushCost()); }
    }
    #endregion
}
