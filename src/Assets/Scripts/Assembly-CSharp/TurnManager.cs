/*
 * Runs one fixed 250 ms simulation turn per DoTurn call. Each turn advances SyncClock, merges
 * pending adds and runs either replay updates and recorded events or the upkeep, movement and
 * combat phases. It then handles path requests, spawn and summon jobs, research, resources and
 * notifications, and applies pending removals. Last, it raises OnTurnTicked, checks end-of-combat
 * conditions and increments the turn number. Adds and removes are deferred to fixed points so the
 * object list never changes while the phases iterate over it.
 */
using System.Collections.Generic;
using dkprotocol;

public class TurnManager
{
    public const int TURN_MS = 250;

    private uint m_turnNum;

    private readonly List<ITurnObject> m_turnObjects = new List<ITurnObject>();

    private readonly List<ITurnObject> m_turnObjectsPendingAdd = new List<ITurnObject>();

    private readonly List<ITurnObject> m_turnObjectsPendingRemoval = new List<ITurnObject>();

    public uint TurnNum => m_turnNum;

    public event TurnTickHandler OnTurnTicked;

    public void ClearAll()
    {
        m_turnObjects.Clear();
        m_turnObjectsPendingAdd.Clear();
        m_turnObjectsPendingRemoval.Clear();
        m_turnNum = 0u;
    }

    public void DoTurn()
    {
        int ms = TURN_MS;
        SyncClock.TickClock(ms);
        if (GameManager.Layout != null)
        {
            GameManager.Layout.ClearPathRequests();
        }

        // New objects join at the start of the turn and are updated in it.
        if (m_turnObjectsPendingAdd.Count > 0)
        {
            for (int i = 0; i < m_turnObjectsPendingAdd.Count; i++)
            {
                m_turnObjects.Add(m_turnObjectsPendingAdd[i]);
            }

            m_turnObjectsPendingAdd.Clear();
        }

        if (DkUtil.IsCurrentGameState<PvpReplayState>())
        {
            for (int i = 0; i < m_turnObjects.Count; i++)
            {
                m_turnObjects[i].ReplayUpdate(ms);
            }

            if (GameManager.Replay != null)
            {
                // Runs every recorded event stamped with a turn at or before the current one.
                while (!GameManager.Replay.BufferExhausted() && GameManager.Replay.GetCurrentTurn() <= m_turnNum)
                {
                    GameManager.Replay.ParseAndExecuteNextEvent();
                }
            }
        }
        else
        {
            // Each phase runs across all objects before the next begins, so every upkeep precedes
            // any movement. Combat is skipped in build mode.
            for (int i = 0; i < m_turnObjects.Count; i++)
            {
                m_turnObjects[i].UpkeepUpdate(ms);
            }

            if (GameManager.Layout != null)
            {
                for (int i = 0; i < m_turnObjects.Count; i++)
                {
                    m_turnObjects[i].MovementUpdate(ms);
                }

                if (!DkUtil.IsCurrentGameState<BuildModeState>())
                {
                    for (int i = 0; i < m_turnObjects.Count; i++)
                    {
                        m_turnObjects[i].CombatUpdate(ms);
                    }
                }
            }
        }

        if (GameManager.Layout != null)
        {
            GameManager.Layout.ExecuteQueuedPathRequests();
        }

        if (GameManager.CreatureManager != null)
        {
            GameManager.CreatureManager.UpdateSummonJobs();
            GameManager.CreatureManager.UpdateSpawnJobs();
        }

        if (GameManager.CurrentPlayer != null)
        {
            GameManager.CurrentPlayer.UpdateSpellResearch();
        }

        if (GameManager.CombatManager != null)
        {
            GameManager.CombatManager.UpdateCollectedResources();
        }

        NotificationController.UpdateNotifications();
        // Objects removed during this turn were still updated in it; they leave only after every
        // phase has run.
        if (m_turnObjectsPendingRemoval.Count > 0)
        {
            for (int i = 0; i < m_turnObjectsPendingRemoval.Count; i++)
            {
                m_turnObjects.Remove(m_turnObjectsPendingRemoval[i]);
            }

            m_turnObjectsPendingRemoval.Clear();
        }

        if (OnTurnTicked != null)
        {
            // Handlers, such as the defense raid spawner, receive the turn number before it is
            // incremented.
            OnTurnTicked(m_turnNum, ms);
        }

        if (!MonoSingleton<TutorialController>.Instance.ScoutingTutorialDungeon && GameManager.CombatManager != null && !DkUtil.IsCurrentGameState<PvpReplayState>())
        {
            // Outside replays and the scouting tutorial dungeon, combat ends in four cases. These
            // are a destroyed army in non-defense combat, total destruction, a destroyed heart in
            // a defense raid and a destroyed heart in PVP.
            if ((GameManager.DefenseRaid == null && GameManager.CombatManager.CheckForArmyDestroyed())
                || GameManager.CombatManager.CheckForTotalDestruction() || GameManager.DefenseRaid != null && GameManager.CombatManager.DestroyedHeart()
                || GameManager.CombatType == CombatType.CT_PVP && GameManager.CombatManager.DestroyedHeart())
            {
                GameManager.CombatManager.EndCombat();
            }
        }
        else if (DkUtil.IsCurrentGameState<PvpReplayState>() && GameManager.Replay.BufferExhausted())
        {
            GameManager.CombatManager.EndCombat();
        }

        if (GameManager.CombatManager != null)
        {
            GameManager.CombatManager.UpdateCombatComplete();
        }

        // Incremented last, so all of a turn's work sees the same number; the first turn is 0.
        m_turnNum++;
    }

    public void Add(ITurnObject obj)
    {
        m_turnObjectsPendingAdd.Add(obj);
    }

    /// <summary>
    /// An object still pending addition is dropped before it ever joins. Any other object is
    /// removed at the end of the next DoTurn.
    /// </summary>
    public void Remove(ITurnObject obj)
    {
        if (m_turnObjectsPendingAdd.Contains(obj))
        {
            m_turnObjectsPendingAdd.Remove(obj);
        }
        else
        {
            m_turnObjectsPendingRemoval.Add(obj);
        }
    }
}
