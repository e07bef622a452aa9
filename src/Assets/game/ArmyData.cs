/*
 * Tracks a player's army: the immortals they own, which one is active, one immortal they hold
 * captive, and creature stacks in two lists, one for home and one for the guild. Stacks are keyed
 * by creature name, so Add merges into an existing entry and Remove drops the entry once its count
 * is used up. The availability checks combine creature counts with the active immortal's knockdown
 * timer and the captive slot. Json.NET serializes the public fields under their own names, and the
 * computed properties are marked JsonIgnore so only raw state is stored.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ArmyData
{
    /// <summary>
    /// Lookups match on immortal_type and return the first match.
    /// </summary>
    public List<OwnedImmortal> owned_immortals = new List<OwnedImmortal>();
    public string active_immortal;
    public CapturedImmortal captured_immortal;
    /// <summary>
    /// Entries added through Add are merged by creature name, so each list holds one stack per
    /// name.
    /// </summary>
    public List<ArmyCreature> army_list = new List<ArmyCreature>();
    public List<ArmyCreature> guild_army_list = new List<ArmyCreature>();

    public bool OwnsImmortal(string immortal)
    {
        return owned_immortals.Exists(owned => owned.immortal_type == immortal );
    }

    public OwnedImmortal GetOwnedImmortal(string immortal)
    {
        return owned_immortals.Find(owned => owned.immortal_type == immortal );
    }

    public OwnedImmortal GetActiveOwnedImmortal()
    {
        return GetOwnedImmortal(active_immortal);
    }

    //captured creatures

    [JsonIgnore]
    public String CapturedImmortalType
    {
        get
        {
            // With no captive the type is null, which HasAvailableCapturedImmortal reads as
            // unavailable.
            if (captured_immortal == null)
            {
                return null;
            }
            return captured_immortal.immortal_type;
        }
    }

    //army generic

    public uint GetCount( ArmyType armyType )
    {
        // Sums every stack in the selected list, and both lists for ARMY_BOTH: 3 home plus 2 guild
        // gives 5.
        uint numTroops = 0;

        if (armyType == ArmyType.ARMY_HOME || armyType == ArmyType.ARMY_BOTH)
        {
            foreach (ArmyCreature creature in army_list)
            {
                numTroops += creature.count;
            }
        }
        
        if (armyType == ArmyType.ARMY_GUILD || armyType == ArmyType.ARMY_BOTH)
        {
            foreach (ArmyCreature creature in guild_army_list)
            {
                numTroops += creature.count;
            }
        }

        return numTroops;
    }

    public uint GetCount( string creature, ArmyType armyType )
    {
        uint numTroops = 0;

        // Only the first stack with this name in each list is counted.
        if (armyType == ArmyType.ARMY_HOME || armyType == ArmyType.ARMY_BOTH)
        {
            ArmyCreature armyCreature = army_list.Find(x => x.creature == creature);
            if (armyCreature != null)
            {
                numTroops += armyCreature.count;
            }
        }

        if (armyType == ArmyType.ARMY_GUILD || armyType == ArmyType.ARMY_BOTH)
        {
            ArmyCreature armyCreature = guild_army_list.Find(x => x.creature == creature);
            if (armyCreature != null)
            {
                numTroops += armyCreature.count;
            }
        }

        return numTroops;
    }

    public bool HasAvailableTroops( ArmyType armyType = ArmyType.ARMY_BOTH )
    {
        // Creatures alone are enough; otherwise only the home army can fall back to immortals, so
        // a guild-only query with no creatures returns false.
        if (GetCount(armyType) > 0)
        {
            return true;
        }

        if (armyType == ArmyType.ARMY_HOME || armyType == ArmyType.ARMY_BOTH)
        {
            // The active immortal counts only while it is not dazed, and the captive counts
            // whenever its type is set.
            return HasAvailableActiveImmortal() || HasAvailableCapturedImmortal();
        }

        return false;
    }

    //captured immortal    

    public bool HasAvailableCapturedImmortal()
    {
        return !string.IsNullOrEmpty(CapturedImmortalType);
    }

    //active immortal

    public bool HasActiveImmortal()
    {
        return GetActiveImmortal() != null;
    }

    public bool HasAvailableActiveImmortal()
    {
        OwnedImmortal immortal = GetActiveImmortal();
        if (immortal == null)
        {
            return false;
        }
        // Dazed means the knockdown timer has not yet elapsed.
        return !immortal.IsDazed;
    }

    public OwnedImmortal GetActiveImmortal()
    {
        // Returns null when nothing is owned or no immortal is active, before searching by type.
        if (owned_immortals.Count == 0)
        {
            return null;
        }
        if (String.IsNullOrEmpty(active_immortal))
        {
            return null;
        }
        return owned_immortals.Find(c => c.immortal_type == active_immortal);
    }

    //guild

    public string GetNextAvailableGuildTroop()
    {
        string creature = string.Empty; 
            
        // The count check rules out an empty guild army, and the search then skips any stack left
        // at zero.
        if (HasAvailableTroops(ArmyType.ARMY_GUILD))
        {
            ArmyCreature armyCreature = guild_army_list.Find(c => c.count != 0);
            if (armyCreature != null)
            {
                creature = armyCreature.creature;
                // Takes one creature from the stack and drops the stack if that was its last one;
                // if nothing was taken, the result stays the empty string.
                Remove(armyCreature.creature, ArmyType.ARMY_GUILD);
            }
        }

        return creature;
    }
       
    public List<ArmyCreature> GetGuildListCopy()
    {
        // Each entry is copied, so callers can change counts without altering this army's guild
        // list.
        List<ArmyCreature> copy = new List<ArmyCreature>(this.guild_army_list.Count);
        foreach (ArmyCreature c in this.guild_army_list)
        {
            copy.Add(new ArmyCreature(c));
        }

        return copy;
    }
        
    public void Add( string creature, ArmyType armyType = ArmyType.ARMY_HOME )
    {
        Add(creature, 1, armyType);
    }

    public void Add( string creature, uint count, ArmyType armyType = ArmyType.ARMY_HOME )
    {
        // Any type other than ARMY_HOME, including ARMY_BOTH, selects the guild list.
        List<ArmyCreature> armyList = armyType == ArmyType.ARMY_HOME ? army_list : guild_army_list;

        ArmyCreature armyCreature = armyList.Find(x => x.creature == creature);
        if (armyCreature != null)
        {
            armyCreature.count += count;
        }
        else
        {
            // A new stack starts at zero, so the count is added the same way as for an existing
            // stack.
            armyCreature = new ArmyCreature();
            armyCreature.creature = creature;
            armyCreature.count += count;
            armyList.Add(armyCreature);
        }
    }

    public void Remove( string creature, ArmyType armyType = ArmyType.ARMY_HOME )
    {
        Remove(creature, 1, armyType);
    }

    public void Remove( string creature, int count, ArmyType armyType = ArmyType.ARMY_HOME )
    {
        List<ArmyCreature> armyList = armyType == ArmyType.ARMY_HOME ? army_list : guild_army_list;

        ArmyCreature armyCreature = armyList.Find(x => x.creature == creature);

        if (armyCreature != null)
        {
            // A count at or above the stack size removes the whole entry instead of leaving zero:
            // removing 5 from a stack of 3 drops it, while removing 2 from 5 leaves 3.
            if (armyCreature.count <= count)
            {
                armyList.Remove(armyCreature);
            }
            else
            {
                armyCreature.count -= (uint) count;
            }
        }
    }

    public void RemoveAll( ArmyType armyType = ArmyType.ARMY_HOME )
    {
        List<ArmyCreature> armyList = armyType == ArmyType.ARMY_HOME ? army_list : guild_army_list;
        armyList.Clear();
    }

    public void RemoveAll( string creature, ArmyType armyType = ArmyType.ARMY_HOME )
    {
        List<ArmyCreature> armyList = armyType == ArmyType.ARMY_HOME ? army_list : guild_army_list;
        // Removes every stack with this name from the chosen list, whereas Remove touches only the
        // first match.
        armyList.RemoveAll(x => x.creature == creature);
    }

    public class ArmyCreature
    {
        public string creature;
        public uint count;

        public ArmyCreature()
        {
        }

        /// <summary>
        /// Copy constructor used by GetGuildListCopy.
        /// </summary>
        public ArmyCreature( ArmyCreature armyCreature )
        {
            this.creature = armyCreature.creature;
            this.count = armyCreature.count;
        }
    }

    public class CapturedImmortal
    {
        public ulong player_id;
        public string player_name = string.Empty;
        public string immortal_type;
        public uint tier;
    }

    public class OwnedImmortal
    {
        public string immortal_type;
        /// <summary>
        /// This timer drives both the dazed and the captured state below.
        /// </summary>
        public AdjustableTimer knockdown_timer = new AdjustableTimer();
        public ulong captured_by_id;

        [JsonIgnore]
        public long CooldownTimeLeftMS
        {
            get { return this.knockdown_timer.TimeRemainingMS; }
        }

        [JsonIgnore]
        public long TotalCooldownTimeMS
        {
            get
            {
                // A fresh timer started with the stored duration and the player's ImmortalRecovery
                // speed reports the speed-adjusted total without touching the live timer.
                AdjustableTimer timer = new AdjustableTimer();
                timer.Start(this.knockdown_timer.duration_ms, GameManager.CurrentPlayer.CalcTimerSpeed(AdjustableTimer.TimerType.ImmortalRecovery) );
                return timer.DurationMS;
            }
        }

        [JsonIgnore]
        public bool IsDazed
        {
            get
            {
                return !this.knockdown_timer.HasElapsed;
            }
        }

        [JsonIgnore]
        public bool IsCaptured
        {
            get
            {
                // Captured while the remaining knockdown time is longer than the tier's knockdown
                // period.
                return CapturedTimeLeftMS > 0;
            }
        }

        [JsonIgnore]
        public long CapturedTimeLeftMS
        {
            get
            {
                // Zero when there is no current player or no tier data for this type.
                if (GameManager.CurrentPlayer != null)
                {
                    TieredCreatureData tieredData = GameManager.CoreData.GetTieredCreatureData(immortal_type);
                    if (tieredData != null)
                    {
                        int tier = (int)GameManager.CurrentPlayer.GetCreatureTier(immortal_type);
                        CreatureData data = tieredData.GetTier(tier);

                        const long MS_PER_MINUTE = 60000;
                        // Capture time is the part of the remaining knockdown time beyond the
                        // tier's knockdown minutes, clamped at zero: 90 minutes left (5,400,000
                        // ms) with knock_down_time_m 60 (3,600,000 ms) gives 1,800,000 ms.
                        return Math.Max(0, knockdown_timer.TimeRemainingMS - (data.knock_down_time_m * MS_PER_MINUTE));
                    }
                }
                return 0;
            }
        }
    }
}
