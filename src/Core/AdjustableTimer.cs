using System;

// A server timer whose speed can change on the way (speed_percent, 100 = normal) and that can be accelerated (acceleration_ms).
public class AdjustableTimer
{
    public enum TimerType
    {
        Build,
        Research,
        Train,
        Summon,
        ImmortalRecovery,
        GuildDonations,
    }

    public long start_time_ms;
    public long duration_ms;
    public long acceleration_ms;
    public int speed_percent = 100;
    public long speed_change_time_ms;

    // Timer-time run so far: real time before the speed change counts at 100 %, after it at speed_percent.
    private long ElapsedMS
    {
        get
        {
            if (start_time_ms <= 0) return 0;
            long now = SyncClock.Current;
            long change = Math.Max(start_time_ms, Math.Min(speed_change_time_ms, now));
            long afterChange = Math.Max(0, now - change);
            return (change - start_time_ms) + afterChange * Math.Max(1, speed_percent) / 100 + acceleration_ms;
        }
    }

    public long TimeRemainingMS
    {
        get
        {
            if (start_time_ms <= 0) return 0;
            long timerLeft = Math.Max(0, duration_ms - ElapsedMS);
            return timerLeft * 100 / Math.Max(1, speed_percent);
        }
    }

    // Real time the whole timer takes at its speed.
    public long DurationMS
    {
        get { return duration_ms * 100 / Math.Max(1, speed_percent); }
    }

    public float PercentComplete
    {
        get
        {
            if (duration_ms <= 0) return start_time_ms > 0 ? 1f : 0f;
            return Math.Min(1f, Math.Max(0f, (float)ElapsedMS / duration_ms));
        }
    }

    public bool HasElapsed
    {
        get { return start_time_ms <= 0 || ElapsedMS >= duration_ms; }
    }

    // Set and not yet cleared: a timer that has run out stays active until its owner has handled the end and cleared it.
    public bool IsActive
    {
        get { return start_time_ms > 0; }
    }

    public void Start(long durationMS, int speedPercent)
    {
        start_time_ms = SyncClock.Current;
        duration_ms = durationMS;
        acceleration_ms = 0;
        speed_percent = speedPercent;
        speed_change_time_ms = start_time_ms;
    }

    public void Clear()
    {
        start_time_ms = 0;
        duration_ms = 0;
        acceleration_ms = 0;
        speed_percent = 100;
        speed_change_time_ms = 0;
    }
}
