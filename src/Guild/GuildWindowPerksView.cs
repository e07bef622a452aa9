/*
 * Works out the unlocked perk level from the guild's donated gold and the manifest's perk levels,
 * then lists every level with its perk names and either an unlocked mark or the cumulative gold it
 * needs. The donate button is enabled only in a guild while the player has some gold, and a
 * donation sends at most DonateGoldAmount.
 */
using UnityEngine;

// The guild perks: gold the guild donated, one row per perk level (unlocked or the gold it needs), and a
// button donating DonateGoldAmount of the player's gold.
public class GuildWindowPerksView : MonoBehaviour, IGuildWindowView
{
    public UILabel GoldDonatedLabel;
    public UIGrid LevelGrid;
    public GuildListItem LevelPrefab;
    public UIButton DonateButton;
    public uint DonateGoldAmount = 1000;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Refresh(GuildData data)
    {
        GuildPerkData perks = GameManager.CoreData.GuildPerks;
        uint unlocked = perks.GuildPerksLevel;
        // With level costs 100, 200 and 300 and 150 donated, one level is unlocked and the label
        // shows 150 against the 300 needed for the next.
        GoldDonatedLabel.text = StringTables.Guild["PERKS_GOLD_DONATED", DkUtil.FormatAmountText(data.goldDonated),
            DkUtil.FormatAmountText(perks.GetCumulativeGoldToUnlockNext(unlocked))];

        DkUtil.PopulateGrid<GuildPerkData.PerkLevel, GuildListItem>(LevelGrid.transform, LevelPrefab, perks.levels, (item, level, index) =>
        {
            string names = string.Empty;
            foreach (string perk in level.perks)
            {
                names += (names.Length > 0 ? ", " : string.Empty) + StringTables.Guild[perk];
            }
            item.Set(StringTables.Guild["PERKS_LEVEL", index + 1], names,
                index < unlocked ? StringTables.Guild["PERKS_UNLOCKED"] : DkUtil.FormatAmountText(perks.GetCumulativeGoldToUnlockNext((uint)index)));
        });
        LevelGrid.Reposition();

        DonateButton.isEnabled = data.IsInGuild() && GameManager.CurrentPlayer.gold > 0;
    }

    private void OnDonateGoldClicked()
    {
        // Caps the donation at the player's gold, so a player with 400 gold and an amount of 1000
        // donates 400.
        uint gold = System.Math.Min(DonateGoldAmount, GameManager.CurrentPlayer.gold);
        if (gold == 0 || !GameManager.GuildData.IsInGuild())
        {
            return;
        }
        GuildController.SendGuildDonateGoldRequest(gold);
    }
}
