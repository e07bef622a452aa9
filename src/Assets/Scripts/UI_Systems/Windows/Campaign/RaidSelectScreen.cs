/*
 * Runs a screen with two panels, a raid selector and a campaign view; SetState shows one and hides
 * the other. Enabling the screen turns off multi-touch, shows the selector, subscribes to both
 * views' raid events and adjusts badges. Disabling restores multi-touch and removes the
 * subscriptions. A raid picked in either panel may be replaced by a tutorial raid. A PVP raid is
 * started only after a tournament status check. Otherwise the panel for the current state starts
 * it.
 */
using UnityEngine;
using System;

public class RaidSelectScreen : MonoBehaviour
{
    public enum RaidSelectState
    {
        RAID_SELECT,
        CAMPAIGN_SELECT
    }

    // content
    public RaidSelectView SelectView;
    public CampaignView CampaignView;
    public GameObject BackButton;

    // config
    public static bool s_skipRaidSelect = false;  
  
    public int HeaderFooterHeight;
    public int NormalLayoutScreenHeight;
    public int NormalLayoutScreenWidth;

    RaidSelectState m_state;

    #region Unity/Setup/Teardown

    void OnEnable()
    {
        // Multi-touch stays off while this screen is enabled; OnDisable turns it back on.
        UICamera.mainCamera.GetComponent<UICamera>().allowMultiTouch = false;

        OnShowSelect();
        RegisterForEvents(true);
        BadgeController.DisableBadge("raid_button");
        BadgeController.AddToDisableCache("exclusive_raid");

        TutorialController.Instance.StartDailyAttackBonusHintSequence();
    }

    void OnDisable()
    {
        if (UICamera.mainCamera != null)
        {
            UICamera.mainCamera.GetComponent<UICamera>().allowMultiTouch = true;
        }
        
        RegisterForEvents(false);
        BadgeController.ClearDisableCache();
    }

    #endregion

    #region click handlers

    void OnBack()
    {
        BackKeyController.GoBack();
    }

    void OnClose()
    {
        BuildUIController.CloseRaidClicked();
    }

    public void OnShowSelect()
    {
        if (!s_skipRaidSelect)
        {            
            SetState(RaidSelectState.RAID_SELECT);
        }
        else
        {
            s_skipRaidSelect = false;
        }
    }

    public void OnShowCampaign()
    {
        // Pushed before switching, so the back key returns from the campaign to the raid selector.
        BackKeyController.PushNavigationCallback(OnShowSelect);
        SetState(RaidSelectState.CAMPAIGN_SELECT);
    }

    #endregion

    private void OnRaidSelected(SelectedRaid data)
    {
        // Wrapped in a delegate so the PVP path can hand it to the tournament check instead of
        // running it at once.
        Action startRaid = () => 
        {
            ToBattle(data);
        };

        // Tutorial overrides - Start a partial defense raid or a full attack raid
        if (DkUtil.InMainTutorial &&
            data.m_mode == SelectedRaid.RaidMode.EXCLUSIVE_RAID &&
            !GameManager.CurrentPlayer.completed_tutorial_defense_raid)
        {
            // During the main tutorial, an exclusive raid picked before the tutorial defense raid
            // is done is replaced by the first defend raid in the tutorial progression. If there
            // is no such raid, normal handling continues.
            PVERaid tutorialDefenseRaid = TutorialController.GetTutorialRaidProgression().raid_progression.Find(p => p.type == RaidType.RAID_DEFEND);
            if (tutorialDefenseRaid != null)
            {
                // Call start v start non-Unity to avoid weirdness with co-routines
                TutorialController.StartTutorialRaid(tutorialDefenseRaid.raid_name, tutorialDefenseRaid.type);
                return;
            }
        }

        if (DkUtil.InMainTutorial &&
            data.m_mode == SelectedRaid.RaidMode.PVP_RAID &&
            !GameManager.CurrentPlayer.completed_tutorial_attack_raid)
        {
            // Same rule for PVP before the tutorial attack raid is done: the first attack raid in
            // the tutorial progression runs instead.
            PVERaid tutorialAttackRaid = TutorialController.GetTutorialRaidProgression().raid_progression.Find(p => p.type == RaidType.RAID_ATTACK);
            if (tutorialAttackRaid != null)
            {
                // Call start v start nonUnity to avoid weirdness with co-routines
                TutorialController.StartTutorialRaid(tutorialAttackRaid.raid_name, tutorialAttackRaid.type);
                return;
            }
        }

        // PVP raids start only through the tournament status check, which gets startRaid as its
        // callback; other modes start right away.
        if (data.m_mode == SelectedRaid.RaidMode.PVP_RAID)
        {
            DkUtil.CheckNotifyTournamentStatus(startRaid);
        }
        else
        {
            startRaid();
        }
    }

    void SetState(RaidSelectState state)
    {
        /// <summary>
        /// This is a bit messy but is required. CampaignView will reset RaidView Background
        /// so we need to use BuildUIController.LastRaidState to get out of that loop
        /// </summary>
        if (BuildUIController.LastRaidState != BuildUIController.RaidState.NONE)
        {
            // A recorded last raid state is reset to NONE first, so this redirect happens once for
            // each recorded state. If the screen was last on the campaign, it reopens the campaign
            // instead of the requested state. Close-raid is pushed below OnShowCampaign's own
            // callback, so back goes first to the selector, then closes the raid window.
            BuildUIController.LastRaidState = BuildUIController.RaidState.NONE;
            if (m_state == RaidSelectState.CAMPAIGN_SELECT)
            {
                BuildUIController.NoNeedToPushCloseRaidWindowCallback = true;
                BackKeyController.PushNavigationCallback(BuildUIController.CloseRaidClicked);
                OnShowCampaign();
                return;
            }
        }
        
        // Only the campaign state shows the back button.
        m_state = state;

        switch (m_state)
        {
            case RaidSelectState.RAID_SELECT:
                CampaignView.Hide();
                SelectView.Show();
                BackButton.SetActive(false);
                break;

            case RaidSelectState.CAMPAIGN_SELECT:
                SelectView.Hide();
                CampaignView.Show();
                BackButton.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Called with true from OnEnable and false from OnDisable, so adds and removals stay paired.
    /// </summary>
    void RegisterForEvents(bool register)
    {
        if (register)
        {
            SelectView.OnRaidSelected += OnRaidSelected;
            SelectView.OnCampaignSelected += OnShowCampaign;
            CampaignView.OnRaidSelected += OnRaidSelected;
        }
        else
        {
            SelectView.OnRaidSelected -= OnRaidSelected;
            SelectView.OnCampaignSelected -= OnShowCampaign;
            CampaignView.OnRaidSelected -= OnRaidSelected;
        }
    }

    void ToBattle(SelectedRaid data)
    {
        // The raid is started by the panel for the current state, which is the one on screen.
        switch (m_state)
        {
            case RaidSelectState.RAID_SELECT:
                SelectView.StartRaid(data);
                break;

            case RaidSelectState.CAMPAIGN_SELECT:
                CampaignView.StartRaid(data);
                break;
        }
    }
}
