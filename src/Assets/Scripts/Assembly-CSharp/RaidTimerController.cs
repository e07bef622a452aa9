/*
 * Drives the raid HUD timer, the wave counter and the raid buttons. Start hides the object during
 * the main tutorial. Otherwise it shows the timer for non-defense raids and the wave counter for
 * defense raids, and labels the end button for replay or ending. The component stays disabled
 * until combat starts, which also switches the header to the ending label. UpdateTimerLabel
 * formats the remaining time and plays one-time voice and music cues once the raid has started,
 * except in replays.
 */
using UnityEngine;

public class RaidTimerController : MonoSingleton<RaidTimerController>
{
    public UILabel TimeLabel;

    public UILabel TimerHeaderLabel;

    public UIResourceDisplay NextButtonResourceDisplay;

    public UIButton EndButton;

    public UILabel EndButtonLabel;

    public GameObject TimerObject;

    public WaveCountWindow WaveCount;

    public UIButton NextWaveButton;

    public GameObject PauseButton;

    public GameObject RotateCameraButton;

    /// <summary>
    /// Set by SetEndingTimerLabel and cleared by SetBeginningTimerLabel. Warnings only play while
    /// it is true.
    /// </summary>
    public bool raidStarted;
    
    /// <summary>
    /// Each flag lets its cue play once. Nothing in this class resets them.
    /// </summary>
    public bool warn2MinPlayed = false;

    public bool warn1MinPlayed = false;

    public bool warn30SecPlayed = false;

    public bool warnBrinkPlayed = false;

    private void Start()
    {
        if (DkUtil.InMainTutorial)
        {
            gameObject.SetActive(false);
            return;
        }

        bool isReplay = DkUtil.IsCurrentGameState<PvpReplayState>();
        TimerObject.SetActive(GameManager.DefenseRaid == null);
        WaveCount.gameObject.SetActive(GameManager.DefenseRaid != null);
        NextWaveButton.gameObject.SetActive(false);
        PauseButton.SetActive(false);
        if (isReplay)
        {
            EndButtonLabel.text = StringTables.Ui["RAID_BUTTON_REPLAY"];
        }
        else
        {
            EndButtonLabel.text = StringTables.Ui["RAID_BUTTON_END"];
        }

        if (RotateCameraButton != null)
        {
            RotateCameraButton.SetActive(isReplay);
        }

        GameManager.CreatureManager.CreatureSpawned += CreatureManager_CreatureSpawned;
        GameManager.CombatManager.OnCombatStart += CombatManager_OnCombatStart;
        // Re-enabled by CombatManager_OnCombatStart.
        enabled = false;
        int gold = (int)GameManager.DungeonData.GetMatchmakingGoldCost();
        NextButtonResourceDisplay.SetResource(ResourceMeter.Resource.Gold, gold);
        // A cost equal to the player's gold still shows as affordable.
        NextButtonResourceDisplay.SetResourceTextColor(ResourceMeter.Resource.Gold, ((gold > GameManager.CurrentPlayer.gold) ? UIResourceDisplay.UnaffordableColor : UIResourceDisplay.AffordableColor));
        SetBeginningTimerLabel();
    }

    public void UpdateTimerLabel(long remainingMS)
    {
        if (!DkUtil.IsCurrentGameState<PvpReplayState>() && raidStarted)
        {
            // Each threshold sits one second above its mark, so the cue fires while the label
            // still reads the mark; 120999 ms displays as 2:00. The else-if chain plays at most
            // one cue per call. If the first call comes at 50000 ms, the two-minute cue plays
            // first and the one-minute cue on a later call.
            if (remainingMS < 121000 && warn2MinPlayed == false)
            {
                AudioController.PostEvent(AudioController.Voice.MinutesLeft02);
                warn2MinPlayed = true;
            }
            else if (remainingMS < 61000 && warn1MinPlayed == false)
            {
                AudioController.PostEvent(AudioController.Voice.MinutesLeft01);
                warn1MinPlayed = true;
            }
            else if (remainingMS < 31000 && warn30SecPlayed == false)
            {
                AudioController.PostEvent(AudioController.Voice.RaidLong);
                warn30SecPlayed = true;
            }
            else if (remainingMS < AudioController.Gamestats.BrinkSecondsLeftTrigger * 1000 
                && GameManager.CombatType == CombatType.CT_PVP 
                && !GameManager.CombatManager.DestroyedHeart() 
                && GameManager.CombatManager.GetDamagePercent(CombatManager.CalculateDamagePercentMode.TOTAL) >= AudioController.Gamestats.BrinkWinLowValue 
                && GameManager.CombatManager.GetDamagePercent(CombatManager.CalculateDamagePercentMode.TOTAL) < AudioController.Gamestats.BrinkWinHighValue 
                && warnBrinkPlayed == false)
            {
                AudioController.PostEvent(AudioController.Voice.Brink50);
                AudioController.PostEvent(AudioController.Music.RaidmodeBrink);
                warnBrinkPlayed = true;
            }
            else if (remainingMS < AudioController.Gamestats.BrinkSecondsLeftTrigger * 1000
                && GameManager.CombatType == CombatType.CT_PVP
                && !GameManager.CombatManager.DestroyedHeart() 
                && GameManager.CombatManager.GetDamagePercent(CombatManager.CalculateDamagePercentMode.TOTAL) >= AudioController.Gamestats.BrinkDominateLowValue 
                && GameManager.CombatManager.GetDamagePercent(CombatManager.CalculateDamagePercentMode.TOTAL) < AudioController.Gamestats.BrinkDominateHighValue 
                && warnBrinkPlayed == false)
            {
                AudioController.PostEvent(AudioController.Voice.Brink100);
                AudioController.PostEvent(AudioController.Music.RaidmodeBrink);
                warnBrinkPlayed = true;
            }
            else if (remainingMS < AudioController.Gamestats.BrinkSecondsLeftTrigger * 1000
                && GameManager.CombatType == CombatType.CT_PVP 
                && !GameManager.CombatManager.DestroyedHeart() 
                && warnBrinkPlayed == false)
            {
                AudioController.PostEvent(AudioController.Music.RaidmodeBrink);
                warnBrinkPlayed = true;
            }
        }

        TimeLabel.text = FormatTimerText(remainingMS);
    }

    public void SetBeginningTimerLabel()
    {
        TimerHeaderLabel.text = StringTables.Ui["RAID_BEGINS_HEADER"];
        raidStarted = false;
    }

    public void SetEndingTimerLabel()
    {
        TimerHeaderLabel.text = StringTables.Ui["RAID_ENDS_HEADER"];
        raidStarted = true;
    }

    private void CombatManager_OnCombatStart()
    {
        SetEndingTimerLabel();
        enabled = true;
    }

    private void OnDestroy()
    {
        if (GameManager.CreatureManager != null)
        {
            GameManager.CreatureManager.CreatureSpawned -= CreatureManager_CreatureSpawned;
        }

        if (GameManager.CombatManager != null)
        {
            GameManager.CombatManager.OnCombatStart -= CombatManager_OnCombatStart;
        }
    }

    /// <summary>
    /// Detaches itself after the first offensive creature spawns and does nothing else.
    /// </summary>
    private void CreatureManager_CreatureSpawned(Creature creature, SpawnType spawnType, bool audio, bool vfx, Building spawnAtBuilding)
    {
        if (creature.Team == Creature.TeamType.Offensive)
        {
            GameManager.CreatureManager.CreatureSpawned -= CreatureManager_CreatureSpawned;
        }
    }

    private void OnQuitButtonClicked()
    {
        DialogWindow.ShowQuitRaidPrompt();
    }

    private void OnNextButtonClicked()
    {
        RaidUIController.NextRaidClicked();
    }

    /// <summary>
    /// Truncates to whole seconds and pads the seconds; 125500 ms gives "2:05".
    /// </summary>
    private static string FormatTimerText(long timeLeftMS)
    {
        long totalSeconds = timeLeftMS / 1000;
        return $"{totalSeconds / 60}:{totalSeconds % 60:00}";
    }
}
