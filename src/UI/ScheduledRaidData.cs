/*
 * Loads the raid schedule once from bundled JSON and answers which scheduled raid is running at a
 * given synced time. Each raid parses its start and end text into synced milliseconds the first
 * time they are read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

// The schedule of daily (exclusive) raids, read from the PvE data "scheduled_raids".
public class ScheduledRaidData
{
    public class ScheduledRaid
    {
        public uint id;
        public string raid_name;
        public string icon;
        public string start_time;
        public string end_time;
        public uint retry_gem_cost;

        private long m_startTime;
        private long m_endTime;

        public long StartTime
        {
            get
            {
                // 0 marks "not yet parsed", so a time that parses to 0 is parsed again on every
                // read.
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
                if (m_endTime == 0)
                {
                    m_endTime = DkUtil.ParseTimeToSyncMS(end_time);
                }
                return m_endTime;
            }
            // A value set here takes the place of the parsed end_time; setting 0 makes the next
            // read parse end_time again.
            set { m_endTime = value; }
        }

        public long TimeRemainingMS
        {
            // Clamped at zero: with EndTime 10,000 and the clock at 12,000, it gives 0, not
            // -2,000.
            get { return System.Math.Max(0L, EndTime - SyncClock.Current); }
        }
    }

    public List<ScheduledRaid> schedule = new List<ScheduledRaid>();

    private static ScheduledRaidData s_instance;

    public static ScheduledRaidData Instance
    {
        get
        {
            if (s_instance == null)
            {
                TextAsset asset = BundleManager.LoadPVEData("scheduled_raids");
                s_instance = (asset != null) ? JsonConvert.DeserializeObject<ScheduledRaidData>(asset.text) : null;
                // A missing asset, or JSON that deserializes to null, leaves an empty schedule, so
                // every lookup returns null.
                if (s_instance == null)
                {
                    s_instance = new ScheduledRaidData();
                }
            }
            return s_instance;
        }
    }

    public ScheduledRaid GetRaidAtTime(long time)
    {
        if (schedule == null)
            return null;

        foreach (ScheduledRaid raid in schedule)
        {
            // Start is inclusive and end is exclusive; when entries overlap, the first in list
            // order wins.
            if (raid != null && raid.StartTime <= time && time < raid.EndTime)
                return raid;
        }
        return null;
    }
}
