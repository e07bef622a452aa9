using System.Collections.Generic;

// The guild achievements of the manifest; a guild's earned ones are listed by key in GuildData.achievements.
public class GuildAchievementsData
{
    public List<GuildAchievement> achievements = new List<GuildAchievement>();

    public class GuildAchievement
    {
        public string key;
        public string icon;
    }
}
