/*
 * Picks the scheduled event that is active at a given sync time for the current platform and
 * player country. Each event turns its start and end strings into sync-clock milliseconds on first
 * read and caches them. The container lowercases every event's country codes on the first lookup,
 * so they match the lowercased player country. A lookup scans the schedule in list order and
 * returns the first event that passes the time, platform and country checks, or null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScheduledEventData
{
    public class ScheduledEvent
    {
        public class CreatureModel
        {
            public string model_name;
            /// <summary>
            /// -1 means no forced tier; the spawn code applies this value only when it is zero or
            /// more.
            /// </summary>
            public int force_tier = -1;
        }

        public string key;
        public string start_time;
        public string end_time;
        public PlatformType platform;
        public uint slapped_imp_efficiency;
        public List<string> country_codes = new List<string>();
        public Dictionary<string, CreatureModel> creature_models = new Dictionary<string, CreatureModel>();
        public Dictionary<string, string> building_models = new Dictionary<string, string>();

        /// <summary>
        /// Zero also means "not yet parsed", so a time that parses to 0 is parsed again on every
        /// read.
        /// </summary>
        private long m_startTime;
        private long m_endTime;

        public long StartTime
        {
            get
            {
                if (m_startTime == 0)
                {
                    m_startTime = DkUtil.ParseTimeToSyncMS(start_time);
                }
                return m_startTime;
            }
        }

        public long EndTime
        {
            get
            {
                if( m_endTime == 0)
                {
                    m_endTime = DkUtil.ParseTimeToSyncMS(end_time);
                }
                return m_endTime;
            }
        }
    }

    private bool m_countriesLowered = false;
    public List<ScheduledEvent> schedule = new List<ScheduledEvent>();

    public ScheduledEvent CurrentEvent
    {
        get { return GetEventAtTime(SyncClock.Current); }
    }

    public ScheduledEvent GetEventAtTime(long time)
    {
        if (schedule == null)
            return null;

        // Must run before the Contains check below, which compares against the lowercased player
        // country.
        LowerCountries();

        string country;
        if (MonoSingleton<AgeGateCountryData>.Instance != null)
        {
            country = MonoSingleton<AgeGateCountryData>.Instance.CountryCode;
        }
        else
        {
            // An empty code still passes every event whose country list is empty.
            country = string.Empty;
        }
        country = country.ToLower();

        int length = schedule.Count;
        for( int i = 0; i < length; i++)
        {
            // Both bounds are exclusive: an event from 1000 to 2000 is active at 1500 but not at
            // 1000 or 2000. When windows overlap, the earlier list entry wins.
            if (schedule[i] != null 
                && schedule[i].StartTime < time 
                && schedule[i].EndTime > time)
            {
                bool isPlatformMatched = schedule[i].platform == PlatformType.ALL || schedule[i].platform == DKConsts.Platform;
                // An empty country list admits all countries.
                bool isValidCountry = schedule[i].country_codes.Count == 0 || schedule[i].country_codes.Contains(country);
                if( isPlatformMatched && isValidCountry)
                    return schedule[i];
            }
        }
        return null;
    }

    private void LowerCountries()
    {
        // Runs once per instance; codes added to the schedule after the first lookup keep their
        // case.
        if(m_countriesLowered)
            return;

        foreach (var evt in schedule)
        {
            for (int i = 0; i < evt.country_codes.Count; ++i)
            {
                evt.country_codes[i] = evt.country_codes[i].ToLower();
            }
        }

        m_countriesLowered = true;
    }
}
