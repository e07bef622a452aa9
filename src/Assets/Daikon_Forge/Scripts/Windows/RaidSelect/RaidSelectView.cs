/*
 * Runs the raid selection screen. On enable it decides which raid buttons show, lays out the
 * button grid, and fills in the army count and the immortal button; button clicks then become
 * OnRaidSelected or OnCampaignSelected events for whoever listens. The daily raid button's Expire
 * event is subscribed in DoAwake and removed in DoDestroy, and it swaps the layout back to the
 * large campaign button when the scheduled raid runs out. Outside the main tutorial, exclusive
 * raid clicks pass through a confirmation or retry dialog.
 */
using UnityEngine;

using dkprotocol;

/// <summary>
/// Implements UI view for selecting what raid this player will attack.
/// </summary>
public class RaidSelectView : FullScreenUIWindow, IRaidSelectView {
    private const string		SCHEDULED_RAID_IMAGE_ROOT	= "UI/ScheduledRaid";
	private const string		SCHEDULED_RAID_DEFAULT_IMAGE = "image_default";

    private enum GridPositions {
        SINGLE,
        HALVES,
        THIRDS
    }

    public DailyRaidButton			ScheduledRaidButton;
	public PveRaidButton			CampaignButton;
	public GameObject				CampaignSmallButton;
	public GameObject               TestYourDungeonButton;
	public UIGrid					Grid;
	public UILabel					ArmyValues;
	public UISlider					ArmyBar;
	public GameObject				ImmortalButton;
	public GameObject				ImmortalButtonOverlay;
	public UISprite					ImmortalIcon;
	public UITexture				EventRaidTexture;
	public UITexture  				TutorialEventRaidTexture;
	public UITexture  				NormalEventRaidTexture;
	public GameObject				PvpRaidGridButton;
    public GameObject				PveRaidGridButton;


	private static readonly Vector3	c_GRID_POSITION_THIRDS = new Vector3(-335.0f, 0.0f, 0.0f);
	private static readonly Vector3	c_GRID_POSITION_HALVES = new Vector3(-240.0f, 0.0f, 0.0f);
    private static readonly Vector3 c_GRID_POSITION_SINGLE = new Vector3(0.0f, 0.0f, 0.0f);
	private static readonly float	c_GRID_CELL_WIDTH_THIRDS = 335.0f;
	private static readonly float	c_GRID_CELL_WIDTH_HALVES = 475.0f;
    #region Events

    public event RaidSelectEvents.OnRaidSelectedEventHandler OnRaidSelected;
    public event RaidSelectEvents.OnCampaignSelectedEventHandler OnCampaignSelected;
	#endregion // Events


	#region Initialization
	protected override void DoAwake ()
	{
		// Paired with the removal in DoDestroy so the handler does not outlive this view.
		ScheduledRaidButton.Expire			+= DisableDailyRaid;
	}

	protected override void DoEnable() {
		// A scheduled raid shows the daily button and the small campaign button in place of the
		// large one. The tutorial branch below can still hide the small button, so these lines
		// must run first.
		ScheduledRaidButton.gameObject.SetActive(RaidSelectUtils.IsRaidAvailable());
		CampaignSmallButton.gameObject.SetActive(RaidSelectUtils.IsRaidAvailable());
		CampaignButton.gameObject.SetActive(!RaidSelectUtils.IsRaidAvailable());
		
		// Applies while in the main tutorial until both tutorial raids, attack and defense, are
		// done.
		if (DkUtil.InMainTutorial
			&& !(GameManager.CurrentPlayer.completed_tutorial_defense_raid
				&& GameManager.CurrentPlayer.completed_tutorial_attack_raid))
		{
			PvpRaidGridButton.SetActive(false);
			PveRaidGridButton.SetActive(false);
			if (!GameManager.CurrentPlayer.completed_tutorial_defense_raid)
			{
				// The tutorial texture is used only until the defense tutorial raid is done; after
				// that, within this branch, the texture is left as it was.
				EventRaidTexture.mainTexture = TutorialEventRaidTexture.mainTexture;
			}
			UpdateGrid(GridPositions.SINGLE);
			CampaignSmallButton.gameObject.SetActive(false);
			TestYourDungeonButton.SetActive(false);
		}
		else
		{
			PvpRaidGridButton.SetActive(true);
			PveRaidGridButton.SetActive(true);
			EventRaidTexture.mainTexture = NormalEventRaidTexture.mainTexture;
			UpdateGrid(GridPositions.THIRDS);
			TestYourDungeonButton.SetActive(true);
		}

		FormatArmyValues();

		SetupImmortalButton();
	}

	protected override void DoDestroy ()
	{
		ScheduledRaidButton.Expire			-= DisableDailyRaid;
	}
	#endregion // Initialization

	/// <summary> Hides this screen </summary>
	public void Hide() {
		gameObject.SetActive(false);
	}

	/// <summary> Shows this screen </summary>
	public void Show() {
		gameObject.SetActive(true);
	}

    /// <summary> Starts a raid! </summary>
    public void StartRaid(SelectedRaid data) {
        RaidSelectUtils.StartRaid(data, false, 0ul, string.Empty, GuildInviteRequest.ThirdParty.NONE);
    }

	// Challenge Screen
	private void OnChallengeClicked () {
		BuildUIController.OpenChallengeClicked();
	}

	// Immortals Screen
	private void OnButtonImmortal() {
		BuildUIController.LastRaidState = BuildUIController.RaidState.RAID;
		BuildUIController.OpenImmortalsClicked();
	}

	// Summon Screen
	private void OnSummonClicked() {
		BuildUIController.LastRaidState = BuildUIController.RaidState.RAID;
		BuildUIController.OpenSummonClicked();
	}

    #region Raid Selection
    /// <summary> Handle the selection of a PvE Raid </summary>
    private void OnPveRaidClicked() {
        if (OnCampaignSelected != null) {
            OnCampaignSelected();
        }
    }

	/// <summary> Handle the selection of a PvP Raid </summary>
	private void OnPvpRaidClicked() {
        if (OnRaidSelected != null) {
			// Nothing is raised when nobody has subscribed. The raid mode alone identifies the
			// choice, and both other arguments are null.
			OnRaidSelected(new SelectedRaid(null, null, SelectedRaid.RaidMode.PVP_RAID));
		}
	}

	/// <summary> Handle the selection of a Self Raid </summary>
	private void OnSelfRaidClicked() {
        if (OnRaidSelected != null) {
			OnRaidSelected(new SelectedRaid(null, null, SelectedRaid.RaidMode.TEST_SELF));
			// Telemetry is logged only when a listener received the selection.
			TelemetryManager.LogRaidSelf();
		}
	}

	/// <summary> Handle the selection of an exclusive raid </summary>
	private void OnExclusiveRaidClicked() {

        // Tutorial players go straight to the exclusive raid, with no dialog and no scheduled-raid
        // lookup.
        if (DkUtil.InMainTutorial) {
            ToExclusiveRaid();
            return;
        }

        ScheduledRaidData.ScheduledRaid todaysRaid = RaidSelectUtils.GetScheduledRaid();
        if (todaysRaid == null) {
            return;
        }

        // A repeat attempt on today's raid asks the player to pay its gem retry cost, while a
        // first attempt asks a plain yes/no confirmation. In both dialogs, only the yes choice
        // calls ToExclusiveRaid.
        if (RaidSelectUtils.HasTriedScheduledRaid(todaysRaid.id)) {
			DialogWindow.DialogResourceButtonParams retryYes = new DialogWindow.DialogResourceButtonParams(ResourceMeter.Resource.Gems, (int)todaysRaid.retry_gem_cost, ToExclusiveRaid, DialogWindow.YesButtonColor);
			DialogWindow.ShowModal(
				StringTables.Ui["RAID_SCHEDULED_RAID_RETRY_BUTTON"],
				StringTables.Ui["DIALOG_LEAVE_DAILY_RAID_TITLE_RETRY"],
				retryYes, 
				true,
				null,
				true
			);
        }
        else {
			DialogWindow.DialogButtonParams yesDialogParams = new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], ToExclusiveRaid, DialogWindow.YesButtonColor, string.Empty);
			DialogWindow.DialogButtonParams noDialogParams = new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_NO"], null, DialogWindow.NoButtonColor, string.Empty);
			DialogWindow.ShowModal(StringTables.Ui["DIALOG_LEAVE_DAILY_RAID_TITLE"], StringTables.Ui["DIALOG_LEAVE_DAILY_RAID"], yesDialogParams, noDialogParams, true, null);
        }
	}

	private void ToExclusiveRaid() {
        if (OnRaidSelected != null) {
			OnRaidSelected(new SelectedRaid(null, null, SelectedRaid.RaidMode.EXCLUSIVE_RAID));
		}
	}
	#endregion // Raid Selection

	private void DisableDailyRaid() {
		// Runs when the daily raid button expires: the view falls back to the large campaign
		// button and the thirds layout.
		ScheduledRaidButton.gameObject.SetActive(false);
		CampaignSmallButton.gameObject.SetActive(false);
		CampaignButton.gameObject.SetActive(true);
		UpdateGrid(GridPositions.THIRDS);
	}

	/// <summary> Updates the Grid that is controlling each button on the screen </summary>
	private void UpdateGrid(GridPositions gridPosition) {
		// Without a grid nothing changes. SINGLE centres the grid at the origin but keeps the
		// halves cell width.
		if(Grid != null) {
			if(gridPosition == GridPositions.THIRDS) {
                Grid.transform.localPosition = c_GRID_POSITION_THIRDS;
                Grid.cellWidth = c_GRID_CELL_WIDTH_THIRDS;
            } else if(gridPosition == GridPositions.HALVES) {
                Grid.transform.localPosition = c_GRID_POSITION_HALVES;
                Grid.cellWidth = c_GRID_CELL_WIDTH_HALVES;
            } else {
                Grid.transform.localPosition = c_GRID_POSITION_SINGLE;
                Grid.cellWidth = c_GRID_CELL_WIDTH_HALVES;
			}
            // Reposition lays the children out again using the new position and cell width.
            Grid.Reposition();
		}
	}

	/// <summary> Sets up the army values </summary>
	private void FormatArmyValues() {

		if(GameManager.CreatureManager == null || GameManager.DungeonData == null)
			return;

		uint population = GameManager.CreatureManager.GetTotalPopulation();
		uint popcap = GameManager.DungeonData.PopCap;

		ArmyValues.text = population + "/" + popcap;

		// A zero cap shows a full bar instead of dividing by zero; otherwise, for example, 30 of
		// 40 gives 0.75.
		if(popcap == 0) { ArmyBar.sliderValue = 1; }
		else { ArmyBar.sliderValue = ((float) population/(float) popcap); }
	}

	private void SetupImmortalButton() {
		// Immortal and Guard Post
		if(!GameManager.CurrentPlayer.Dungeon.HasCompletedBuildingOfType("guard_post") || !GameManager.CurrentPlayer.army.HasActiveImmortal()) {
			// The button is hidden unless a guard_post building is complete and the player has an
			// active immortal.
			ImmortalButton.SetActive(false);
			return;
		}
		
		// Immortal isn't dazed
		ImmortalButton.SetActive(true);
		ArmyData.OwnedImmortal immortal = GameManager.CurrentPlayer.army.GetActiveImmortal();
		// The sprite name is built from the immortal's type.
		ImmortalIcon.spriteName = "icons_deployable_" + immortal.immortal_type;
		// The overlay marks an immortal that is dazed or captured, while the button itself stays
		// visible.
		ImmortalButtonOverlay.SetActive(immortal.IsDazed || immortal.IsCaptured);
	}
}
