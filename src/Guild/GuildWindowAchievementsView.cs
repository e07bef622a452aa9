/*
 * Lists every achievement in the manifest with its name, description and earned state, under a
 * header counting earned against total. An achievement counts as earned when its key is in the
 * guild's achievements list.
 */
using UnityEngine;

// The guild achievements of the manifest, each marked earned or not by the player's guild.
public class GuildWindowAchievementsView : MonoBehaviour, IGuildWindowView
{
    public UILabel EarnedLabel;
    public UIGrid AchievementGrid;
    public GuildListItem AchievementPrefab;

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
        GuildAchievementsData achievements = GameManager.CoreData.GuildAchievements;
        // The earned count comes from the guild's key list, while the total is the manifest's
        // achievement count.
        EarnedLabel.text = StringTables.Guild["ACHIEVEMENTS_EARNED", data.AchievmentsEarned, achievements.achievements.Count];

        DkUtil.PopulateGrid<GuildAchievementsData.GuildAchievement, GuildListItem>(AchievementGrid.transform, AchievementPrefab, achievements.achievements, (item, achievement, index) =>
        {
            bool earned = data.achievements.Contains(achievement.key);
            item.Set(StringTables.Guild[achievement.key], StringTables.Guild[achievement.key + "_DESC"],
                StringTables.Guild[earned ? "ACHIEVEMENT_EARNED" : "ACHIEVEMENT_NOT_EARNED"]);
            item.Icon.spriteName = achievement.icon;
            // Unearned achievements show their icon greyed out.
            item.Icon.grayscale = !earned;
        });
        AchievementGrid.Reposition();
    }
}
