/*
 * Holds the achievement definitions as a list, each with its ordered ranks, and answers lookups by
 * key, by challenge name and by rank index. It also counts how many ranks can be shown in the
 * achievement window. Every lookup is a linear scan that returns the first match or null, so if
 * two entries share a key or a challenge name, the earlier one wins.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Client side representation of the player-independent bits of achievements we receive in our manifest.
/// </summary>
public class AchievementsData
{    
    public List<Achievement> achievements = new List<Achievement>();

    /// <summary>
    /// Gets the (static) achievement that has the specified name, or null if it wasn't found.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public Achievement GetAchievement(string key)
    {
        foreach (Achievement a in achievements)
        {
            // Uses string Equals, so matching is exact and case-sensitive.
            if (a.key.Equals(key))
            {
                return a;
            }
        }

        return null;
    }

    public Achievement GetAchievementForChallenge(ChallengeData challenge)
    {
        foreach (Achievement a in achievements)
        {
            // Only challenge-complete achievements are considered, and for those param1 is
            // compared against the challenge's name.
            if (a.type == AchievementEvent.AE_CHALLENGE_COMPLETE)
            {
                if (a.param1.Equals(challenge.challenge_name))
                {
                    return a;
                }
            }
        }

        return null;
    }

    public class Achievement
    {
        public string key;
        public string icon;
        public List<Rank> ranks = new List<Rank>();
        public AchievementEvent type;
        public string param1;
        public uint default_value;
        public bool skip_unlock_window;
        public bool skip_achievement_window;
        
        #region cached calculations
        /// <summary>
        /// Cache for NumVisibleRanks. It stays null until the first read and is never cleared
        /// afterwards, so later edits to ranks or to the skip flags are not counted.
        /// </summary>
        private int? m_numVisibleRanks;
        #endregion

        public Rank GetRank(uint rank)
        {
            // The rank is unsigned, so only the upper bound matters. With 3 ranks, indexes 0 to 2
            // return a rank and 3 returns null.
            if ((rank >= 0) && (rank < ranks.Count))
            {
                return ranks[(int)rank];
            }

            return null;
        }
        

        public int NumVisibleRanks
        {
            get
            {
                if (!m_numVisibleRanks.HasValue)
                {
                    m_numVisibleRanks = 0;

                    // If the whole achievement is skipped, it counts as zero visible ranks
                    // whatever its ranks say. Otherwise each rank without the skip flag adds one:
                    // 4 ranks with one skipped gives 3.
                    if (!skip_achievement_window)
                    {
                        foreach (Rank r in ranks)
                        {
                            if (!r.skip_achievement_window)
                            {
                                m_numVisibleRanks++;
                            }
                        }
                    }
                }

                return m_numVisibleRanks.Value;
            }
        }
    }

    /// <summary>
    /// Returns null when either the key or the rank index is not found.
    /// </summary>
    public Rank GetAchievementRank(string key, uint rank)
    {
        Achievement achievement = GetAchievement(key);
        if(achievement != null)
        {
            return achievement.GetRank(rank);
        }
        return null;
    }

    public class Rank
    {
        public uint value;
        public uint gem_reward;
        public bool skip_unlock_window;
        public bool skip_achievement_window;

        #region external platform answers
        public string gamecenter;
        public GooglePlayId googleplayservices;
        public string gamecircle;
        #endregion
    }

    public class GooglePlayId
    {
        public string na;
        public string row;
    }

    /// <summary>
    /// Sums NumVisibleRanks over all achievements; each achievement's count is cached after it is
    /// first computed.
    /// </summary>
    public int GetTotalNumVisibleAchievementRanks()
    {
        int total = 0;
        for (int i = 0; i < achievements.Count; i++)
        {
            total += achievements[i].NumVisibleRanks;
        }
        return total;
    }
}
