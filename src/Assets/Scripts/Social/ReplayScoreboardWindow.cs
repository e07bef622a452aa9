/*
 * Fills a scoreboard panel for a single CombatSummary. SetContent stores the summary and raid
 * type, writes the type into the summary, and then refreshes the header, player info, resource
 * totals, the grid of deployed minions and spells, and the buttons, in that order. Replay and
 * revenge clicks are handed to BuildUIController. The static s_waitingOnReplay flag, shared by all
 * instances, blocks further replay requests once one has started. Setting DraggablePanel points
 * every non-null drag contents entry at the given panel.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Displays the results of a combat session to the user
/// </summary>
public class ReplayScoreboardWindow : MonoBehaviour
{
	#region Public Members
    /// <summary>
    /// Set when a replay request is sent; nothing in this class clears it.
    /// </summary>
    public static bool s_waitingOnReplay = false;

    public UIDraggablePanel DraggablePanel
    {
        set
        {
            if (DragPanelContents != null)
            {
                for (int i = 0; i < DragPanelContents.Length; i++)
                {
                    if (DragPanelContents[i] != null)
                    {
                        DragPanelContents[i].draggablePanel = value;
                    }
                }
            }
        }
    }
    #endregion

    #region Private Members
    public ScoreboardCreatureListItem MinionListItem;
    public UISprite Background;
    public Color VictoryColor;
    public Color DefeatColor;
    public UISprite[] Stars;
    public UILabel TimeElapsed;
    public UILabel PlayerName;
    public GuildIcon GuildIcon;
    public UILabel GuildName;
    public UIResourceDisplay PlayerEvilResourceDisplay;
    public UIResourceDisplay MainResourceDisplay;
    public UILabel VictoryDefeatLabel;
    public UIGrid MinionsParent;
    public UILabel ELODeltaResourceDisplay;
    public GameObject RevengeButton;
    public GameObject ReplayButton;
    public UILabel DamagePercent;
    public LeagueOfEvilIcon LeagueIcon;
    public GameObject RevengeBonus;
    public UILabel RevengeBonusRevengeLabel;
    public UILabel RevengeBonusGemsLabel;

    public UIDragPanelContents[] DragPanelContents;

    private CombatSummary m_combatSummary;
    private RaidType m_type;
    private uint m_totalCast;
	#endregion

    #region Public Methods
    public void SetContent(CombatSummary summary, RaidType type)
    {
        m_type = type;
        m_combatSummary = summary;
		// The raid type is also written into the stored summary, so the summary handed to
		// GameManager.ReplaySummary carries it.
		m_combatSummary.raid_type = type;
        ShowWindow();
    }
    #endregion

    #region Private Methods
    private void ShowWindow()
    {
        UpdateHeader();
        UpdatePlayerInfo();
        SetResourceDisplays();
        RevealMinionsAndSpells();
        UpdateButtons();
    }

    private void UpdateHeader()
    {
        if (m_combatSummary.victory)
        {
            VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_WIN"];
            Background.color = VictoryColor;
        }
        else
        {
            VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_LOSS"];
            Background.color = DefeatColor;
        }

        // An attack_time of zero or less leaves the elapsed label empty. Otherwise the label shows
        // the synced clock minus the attack time.
        if (m_combatSummary.attack_time > 0)
        {
            long elapsed = (SyncClock.Current - m_combatSummary.attack_time);
            TimeElapsed.text = StringTables.Ui["SCOREBOARD_HEADING_ELAPSED_TIME", DkUtil.FormatShortTimerTextMS(elapsed, 2)];
        }
        else
        {
            TimeElapsed.text = string.Empty;
        }

        // Stars up to the computed count get the full sprite and the rest get the empty one, so 2
        // stars give full, full, empty. The update is skipped when fewer than three sprites are
        // assigned.
        int stars = DkUtil.CalculateStars(m_combatSummary.damage_percent, m_combatSummary.destroyed_heart);
        if (Stars != null && Stars.Length >= 3)
        {
            for (int i = 0; i < 3; i++)
            {
                Stars[i].spriteName = (i < stars) ? "icon_raid_star" : "icon_raid_star_empty";
            }
        }

        DamagePercent.text = StringTables.Ui["SCOREBOARD_DAMAGE_PERCENT", DkUtil.FormatAmountPercentText((int)m_combatSummary.damage_percent, false)];
    }

    private void UpdatePlayerInfo()
    {
        PlayerName.text = m_combatSummary.player_name;
        GuildIcon.Set(m_combatSummary.guild_icon);
        GuildName.text = m_combatSummary.guild_name;

        // A guild_icon of uint.MaxValue hides both the guild icon and the guild name.
        GuildIcon.gameObject.SetActive(m_combatSummary.guild_icon < uint.MaxValue);
        GuildName.gameObject.SetActive(m_combatSummary.guild_icon < uint.MaxValue);

        PlayerEvilResourceDisplay.SetResource(ResourceMeter.Resource.ELORating, (int)m_combatSummary.player_elo);
        LeagueIcon.PopulateWithCombatSummary(m_combatSummary, m_type);
    }

    private void SetResourceDisplays()
    {
        int gold = m_combatSummary.gold;
        int stone = m_combatSummary.stone;
        int bp = (int)m_combatSummary.battle_points_delta;

        // Bonus gold and stone count only for attack raids with the bonus awarded, while the
        // battle point bonus applies to any raid type. For example, 400 gold plus a 100 bonus
        // shows 500.
        if (m_type == RaidType.RAID_ATTACK && m_combatSummary.resource_bonus_awarded)
        {
            gold += m_combatSummary.bonus_gold;
            stone += m_combatSummary.bonus_stone;
        }

        if (m_combatSummary.bp_bonus_awarded)
        {
            bp += m_combatSummary.bonus_bp;
        }

        MainResourceDisplay.SetResource(ResourceMeter.Resource.Gold, gold);
        MainResourceDisplay.SetResource(ResourceMeter.Resource.Stone, stone);
        MainResourceDisplay.SetResource(ResourceMeter.Resource.Battle, bp);
        
        ELODeltaResourceDisplay.text = DkUtil.FormatAmountText(m_combatSummary.elo_delta, true);
    }

    private void RevealMinionsAndSpells()
    {
        List<ScoreboardListItem.Data> minion_data = new List<ScoreboardListItem.Data>();
        // The immortals and the guild banner each add one entry with a count of 1.
        if (m_combatSummary.UsedActiveImmortal())
        {
            minion_data.Add(new ScoreboardListItem.Data(1, m_combatSummary.active_immortal_used, MinionType.MT_ACTIVE_IMMORTAL));
        }

        if (m_combatSummary.UsedCapturedImmortal())
        {
            minion_data.Add(new ScoreboardListItem.Data(1, m_combatSummary.captured_immortal_used, MinionType.MT_CAPTURED_IMMORTAL));
        }

        if (m_combatSummary.UsedGuildBanner())
        {
            minion_data.Add(new ScoreboardListItem.Data(1, "skeleton_banner", MinionType.MT_GUILD_BANNER_HOLDER, m_combatSummary.attacker_guild_icon));
        }

        foreach (KeyValuePair<string, uint> creature in m_combatSummary.creatures)
        {
            ScoreboardListItem.Data data = new ScoreboardListItem.Data(creature.Value, creature.Key, MinionType.MT_MINION);
            minion_data.Add(data);
        }

        // add spells
        foreach (string spellId in GameManager.CoreData.spells)
        {
            if (m_combatSummary.spells.ContainsKey(spellId))
            {
                var spell = new ScoreboardListItem.Data(m_combatSummary.spells[spellId], spellId);
                spell.isSpell = true;
                minion_data.Add(spell);
            }
        }

        // Sorting uses the comparison defined by Data, so the order of adding does not decide the
        // display order.
        minion_data.Sort();
        DkUtil.PopulateGrid(
            MinionsParent.transform,
            MinionListItem,
            minion_data,
            PopulateMinionOrSpellDeployed);

        MinionsParent.Reposition();
    }

    private void PopulateMinionOrSpellDeployed(
        ScoreboardCreatureListItem item,
        ScoreboardListItem.Data data,
        int index)
    {
        item.SetData(data);
    }

    private void UpdateButtons()
    {
        bool revenge_enabled = false;
        if (RevengeButton != null)
        {
            // revenge_enabled stays false when no revenge button is assigned, which also hides the
            // revenge bonus below.
            revenge_enabled = m_combatSummary.allow_revenge;
            RevengeButton.gameObject.SetActive(revenge_enabled);
        }
        bool replay_available = false;
        if (ReplayButton != null)
        {
            // A replay needs an expiry still in the future, replay versions matching CoreData, a
            // client replay version of 4 and the watch-replays switch on.
            bool replay_exp_not_expired = m_combatSummary.replay_exp > SyncClock.Current;
            bool expected_version = (GameManager.CoreData != null) && (m_combatSummary.replay_version == GameManager.CoreData.replay_version);
            expected_version &= (m_combatSummary.client_replay_version == 4);

            replay_available = replay_exp_not_expired
                      && expected_version
                      && DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.WATCH_REPLAYS);

            ReplayButton.gameObject.SetActive(replay_available);
        }

        // The bonus shows only when revenge is allowed and CoreData gives a nonzero gems-per-star
        // value.
        RevengeBonus.SetActive(revenge_enabled && GameManager.CoreData.revenge_bonus_gems_per_star != 0);
        if (RevengeBonus.activeSelf)
        {
            RevengeBonusGemsLabel.text = string.Format("{0}", GameManager.CoreData.revenge_bonus_gems_per_star);
            RevengeBonusRevengeLabel.text = StringTables.Ui["REPLAY_BUTTON_REVENGE"] + ":";
        }

    }

    private void OnReplayClicked()
    {
        // Clicks are ignored while a replay is pending or while replays are switched off. An empty
        // replay_name is also ignored, and the flag stays unset.
        if (s_waitingOnReplay || !DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.WATCH_REPLAYS))
        {
            return;
        }

        if (!string.IsNullOrEmpty(m_combatSummary.replay_name))
        {
            s_waitingOnReplay = true;
            GameManager.ReplaySummary = m_combatSummary;
            GameManager.CombatType = CombatType.CT_REPLAY;
            BuildUIController.OnReplayClicked(m_combatSummary.replay_name);
        }
    }

    private void OnRevengeClicked()
    {
        // A player_id of zero or less cannot be targeted, so the click does nothing.
        if (m_combatSummary.player_id <= 0)
        {
            return;
        }

        StartRevengePvP();
    }

    private void StartRevengePvP()
    {
        BuildUIController.OnRevengeClicked(m_combatSummary.player_id);
    }
    #endregion
}
