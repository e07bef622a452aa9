/*
 * Models timed dungeon work as Job objects that JobManager keeps in one list and drives through
 * repeated Update calls against SyncClock.Current. A job becomes Started once the clock reaches
 * StartTime and Finished once it reaches StartTime + JobLengthMS. At that point its subclass
 * OnFinish runs, the job leaves the manager and the end listeners fire. Dig and build jobs get a
 * worker imp and count against the player's imp total; raid spawn jobs share the list but are not
 * counted. A rush shortens JobLengthMS to the time already elapsed, so the job completes at once.
 */
using System;
using System.Collections.Generic;

// Timed work in the dungeon (digging, building, raid spawns): starts at a sync-clock time, lasts
// JobLengthMS, can be rushed for gems (CoreData.GetRushGems) and calls OnFinish when done.
public abstract class Job
{
    public event Action OnJobStartDelegate;
    public event Action OnJobEndDelegate;

    public IntVector2 Position { get; set; }
    public long StartTime { get; set; }
    public long JobLengthMS { get; set; }
    public bool Started { get; private set; }
    public bool Finished { get; private set; }
    public Creature Worker { get; set; }

    public virtual int Priority { get { return 0; } }
    public virtual CreatureState CreatureState { get { return CreatureState.Working; } }

    /// <summary>
    /// Clamped at zero. Example: StartTime 1000, JobLengthMS 5000 and clock 4000 leave 2000 ms.
    /// </summary>
    public long TimeLeftMS { get { return Math.Max(0, StartTime + JobLengthMS - SyncClock.Current); } }
    /// <summary>
    /// With the numbers above, Progress is 1 - 2000/5000 = 0.6. A job with zero length reports 1
    /// instead of dividing by zero.
    /// </summary>
    public float Progress { get { return JobLengthMS > 0 ? 1f - (float)TimeLeftMS / JobLengthMS : 1f; } }

    public uint RushGems()
    {
        return GameManager.CoreData.GetRushGems(TimeLeftMS);
    }

    // Pays the rush gems and finishes the job now; the server charges the same and ends its job too.
    public void Accelerate()
    {
        uint gems = RushGems();
        // With too few gems the call returns without any change or message.
        if (GameManager.CurrentPlayer.gems < gems)
            return;
        GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gems, gems, "rush");
        ClientNet.SendMessageToUEP(dkprotocol.MessageType.MsgType_AccelerateJob, new dkprotocol.AccelerateJob { position = BuildManager.ToCoordinates(Position) });
        JobManager.MarkAcceleration();
        // Sets the end time to now, so the Update below finishes a started job. A job whose
        // StartTime is still ahead gets length 0 and finishes once the clock reaches StartTime.
        JobLengthMS = Math.Max(0, SyncClock.Current - StartTime);
        Update(SyncClock.Current);
    }

    /// <summary>
    /// Ends the job without running OnFinish; the Finished flag makes repeated calls do nothing.
    /// </summary>
    public void Cancel()
    {
        if (Finished)
            return;
        Finished = true;
        if (GameManager.JobManager != null)
            GameManager.JobManager.RemoveJob(this);
        if (OnJobEndDelegate != null)
            OnJobEndDelegate();
    }

    public void Update(long now)
    {
        // This guard means OnFinish runs at most once and no events follow a cancel.
        if (Finished)
            return;
        if (!Started && now >= StartTime)
        {
            Started = true;
            if (OnJobStartDelegate != null)
                OnJobStartDelegate();
        }
        // Start and finish can both happen in the same Update when the clock is already past the
        // end.
        if (Started && now >= StartTime + JobLengthMS)
        {
            Finished = true;
            OnFinish();
            // UpdateJobs and ExpediteRaidSpawnJobs loop over a separate list, so removing the job
            // from m_jobs here does not disturb their loops.
            if (GameManager.JobManager != null)
                GameManager.JobManager.RemoveJob(this);
            if (OnJobEndDelegate != null)
                OnJobEndDelegate();
        }
    }

    protected abstract void OnFinish();
}

// Digging out one rock cube; when done the cube becomes floor and what was buried in it goes to the player.
public class DigJob : Job
{
    protected override void OnFinish()
    {
        DungeonCube cube = GameManager.Layout[Position];
        // A cube that is missing or already flat gives nothing, so a second finish cannot pay out
        // twice.
        if (cube == null || cube.IsFlat)
            return;
        cube.AudioHack = true;
        GameManager.Layout.SetTileType(Position, DungeonTileType.DTT_FLOOR);
        // The resource is credited once, then cleared both from the cube and from the dungeon's
        // resource list so neither source can pay again.
        if (cube.ResourceType != null && cube.ResourceAmount > 0)
        {
            GameManager.CurrentPlayer.AddDigResource(Position, cube.ResourceType.Value, cube.ResourceAmount);
            GameManager.CurrentPlayer.Dungeon.resources.RemoveAll(r => r.x == Position.x && r.y == Position.y);
            cube.ResourceType = null;
            cube.ResourceAmount = 0;
        }
    }
}

// Building or upgrading one building; when done it reaches its next tier.
public class BuildJob : Job
{
    public Building Building { get; set; }

    protected override void OnFinish()
    {
        Building.FinishUpgrade();
    }
}

public class JobManager
{
    /// <summary>
    /// Static, so one rush window is shared by every JobManager instance.
    /// </summary>
    private static long s_accelerationEndTime;
    private readonly List<Job> m_jobs = new List<Job>();

    public event Action<int> AvailableWorkersChanged;

    public static long GetAccelerationEndTime() { return s_accelerationEndTime; }

    // Timers show the accelerate icon for the rush-timer window after a rush.
    public static void MarkAcceleration()
    {
        // rush_timer_s is in seconds; for example, 3 gives a window that ends 3000 ms after now.
        s_accelerationEndTime = SyncClock.Current + (long)(GameManager.CoreData.rush_timer_s * 1000);
    }

    /// <summary>
    /// Only dig and build jobs occupy workers; raid spawn jobs are left out.
    /// </summary>
    public int Count { get { return m_jobs.FindAll(j => j is DigJob || j is BuildJob).Count; } }
    public int TotalWorkers { get { return GameManager.CurrentPlayer != null ? (int)GameManager.CurrentPlayer.num_imps : 0; } }
    /// <summary>
    /// Clamped at zero: 3 imps and 5 jobs give 0, not -2.
    /// </summary>
    public int CountFreeWorkers { get { return Math.Max(0, TotalWorkers - Count); } }

    public bool HasJobAtPosition<T>(IntVector2 pos) where T : Job
    {
        // Matches T and its subclasses.
        return m_jobs.Exists(j => j is T && j.Position == pos);
    }

    public Job GetJobAt(IntVector2 pos)
    {
        // Returns the first job of any kind on that tile.
        return m_jobs.Find(j => j.Position == pos);
    }

    public Job FindJobByCreature(Creature creature)
    {
        return m_jobs.Find(j => j.Worker == creature);
    }

    // A dig job on a rock cube, from a server tag (its duration) or a new tag (the rock's mine time).
    public bool AddDigJob(IntVector2 pos, DungeonData.DigTag tag, uint durationMS, bool userInput)
    {
        DungeonCube cube = GameManager.Layout[pos];
        // Refuses a missing or flat cube and a tile that already has a dig job, so each rock
        // carries at most one dig job at a time.
        if (cube == null || cube.IsFlat || HasJobAtPosition<DigJob>(pos))
            return false;
        DigJob job = new DigJob();
        job.Position = pos;
        job.StartTime = tag != null ? tag.start_time : SyncClock.Current;
        // A duration of 0 falls back to the rock type's mine time from CoreData.
        job.JobLengthMS = durationMS > 0 ? durationMS : GameManager.CoreData.GetRockMineTimeMS(cube.TileType);
        // A tag is recorded only for user input and only when none exists for that tile, so tags
        // loaded from the server are not duplicated.
        if (userInput && GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.Dungeon.dig_tags.Find(t => t.position == pos) == null)
        {
            DungeonData.DigTag newTag = new DungeonData.DigTag();
            newTag.position = pos;
            newTag.start_time = job.StartTime;
            newTag.duration_ms = (uint)job.JobLengthMS;
            GameManager.CurrentPlayer.Dungeon.dig_tags.Add(newTag);
        }
        AddJob(job);
        return true;
    }

    public BuildJob AddBuildJob(Building building)
    {
        BuildJob job = new BuildJob();
        job.Building = building;
        job.Position = building.Tile;
        job.StartTime = building.BuildStartTime;
        BuildingData next = GameManager.CoreData.GetBuildingData(building.Type, building.Tier + 1);
        // Uses the next tier's build time: build_time_s 60 gives 60000 ms. With no data for the
        // next tier, the length is 0 and the job finishes on its first Update after StartTime.
        job.JobLengthMS = next != null ? next.build_time_s * 1000L : 0;
        AddJob(job);
        return job;
    }

    public RaidSpawnJob AddRaidSpawnJob(string creatureType, int tier, Building building, long startTime, long delayMS, Creature.TeamType team,
        RaidSpawnJob.RaidSpawnJobFinished onFinished = null, RaidSpawnJob.GetRaidEntrance getEntrance = null, int entranceIndex = 0, int wave = 0)
    {
        RaidSpawnJob job = new RaidSpawnJob();
        job.creatureType = creatureType;
        job.tier = tier;
        job.building = building;
        job.team = team;
        job.entranceIndex = entranceIndex;
        job.wave = wave;
        job.StartTime = startTime;
        job.JobLengthMS = delayMS;
        job.Position = building != null ? building.Tile : IntVector2.Zero;
        if (onFinished != null)
            job.OnRaidSpawnJobFinished += onFinished;
        if (getEntrance != null)
            job.OnWantRaidEntrance += getEntrance;
        // Added directly instead of through AddJob, so the raid spawn job gets no worker and
        // raises no worker event.
        m_jobs.Add(job);
        return job;
    }

    public void AccelerateJob(IntVector2 tile)
    {
        Job job = GetJobAt(tile);
        if (job != null)
            job.Accelerate();
    }

    public void ExpediteRaidSpawnJobs(Creature.TeamType team)
    {
        // Iterates a copy because Update removes finished jobs from m_jobs.
        foreach (Job job in m_jobs.ToArray())
        {
            RaidSpawnJob spawn = job as RaidSpawnJob;
            if (spawn != null && spawn.team == team)
            {
                // Min keeps a start time that has passed and never moves one later. With length 0,
                // a job whose start has passed both starts and finishes in this Update.
                spawn.StartTime = Math.Min(spawn.StartTime, SyncClock.Current);
                spawn.JobLengthMS = 0;
                spawn.Update(SyncClock.Current);
            }
        }
    }

    // Runs the jobs of that kind, highest priority first.
    public void UpdateJobs<T>() where T : Job
    {
        List<Job> due = m_jobs.FindAll(j => j is T);
        // Sorted by descending Priority. List.Sort is not stable, so jobs with equal priority have
        // no fixed order.
        due.Sort((a, b) => b.Priority.CompareTo(a.Priority));
        foreach (Job job in due)
            job.Update(SyncClock.Current);
    }

    private void AddJob(Job job)
    {
        m_jobs.Add(job);
        if (GameManager.CreatureManager != null)
            job.Worker = GameManager.CreatureManager.Creatures.Find(c => c.Type == "imp" && !c.Dead && FindJobByCreature(c) == null);
        RaiseWorkersChanged();
    }

    public void RemoveJob(Job job)
    {
        // Fires only when the job was in the list and occupies a worker, so a repeated removal
        // raises nothing.
        if (m_jobs.Remove(job) && (job is DigJob || job is BuildJob))
            RaiseWorkersChanged();
    }

    private void RaiseWorkersChanged()
    {
        if (AvailableWorkersChanged != null)
            AvailableWorkersChanged(CountFreeWorkers);
    }
}
