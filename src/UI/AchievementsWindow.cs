using UnityEngine;

// The menu's achievements window: a row for each achievement of the manifest that shows in the window, with the
// player's visible ranks of its visible ranks and the reward of the next one, and the visible ranks earned of all.
// Its close button goes back, which hides it (MenuUIController put its hiding on the back-key stack).
public class AchievementsWindow : MonoBehaviour
{
    public UILabel EarnedLabel;
    public UIGrid Grid;
    public GuildListItem ItemPrefab;

    private void OnEnable()
    {
        if (GameManager.CoreData == null || GameManager.CurrentPlayer == null)
        {
            return;
        }

        AchievementsData data = GameManager.CoreData.Achievements;
        var shown = data.achievements.FindAll(a => a.NumVisibleRanks > 0);
        int earned = 0;
        DkUtil.PopulateGrid<AchievementsData.Achievement, GuildListItem>(Grid.transform, ItemPrefab, shown, (item, achievement, index) =>
        {
            uint rank = GameManager.CurrentPlayer.GetAchievementRank(achievement.key);
            int visible = 0;
            AchievementsData.Rank next = null;
            for (uint i = 0; i < achievement.ranks.Count; ++i)
            {
                AchievementsData.Rank r = data.GetAchievementRank(achievement.key, i);
                if (r.skip_achievement_window) continue;
                if (i < rank) visible++;
                else if (next == null) next = r;
            }
            earned += visible;
            item.Set(DkUtil.GetAchievementDisplayName(achievement.key),
                next != null ? StringTables.Ui["ACHIEVEMENT_NEXT_REWARD", next.gem_reward] : StringTables.Ui["ACHIEVEMENT_COMPLETE"],
                StringTables.Ui["GENERIC_METER_FORMAT", visible, achievement.NumVisibleRanks]);
            item.Icon.spriteName = achievement.icon;
            item.Icon.grayscale = visible == 0;
        });
        Grid.Reposition();
        EarnedLabel.text = StringTables.Ui["ACHIEVEMENTS_RANKS_EARNED", earned, data.GetTotalNumVisibleAchievementRanks()];
    }

    private void OnCloseClicked()
    {
        BackKeyController.GoBack();
    }
}
