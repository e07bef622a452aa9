/*
 * Holds the deserialized replay plus a cursor. The caller checks BufferExhausted and
 * GetCurrentTurn before each ParseAndExecuteNextEvent, which advances the cursor and counts
 * deploys, spells and failures for DumpReplayMetrics. Events play in list order, so the list must
 * already be sorted by turn.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

// A recorded combat as the server sends it: the replay version, the defender's player data (JSON) and the attacker's
// actions in turn order. During PvpReplayState the TurnManager plays each action on its turn through the combat model.
public class ReplayData
{
    public const string c_KIND_DEPLOY = "deploy";
    public const string c_KIND_SPELL = "spell";

    public class ReplayEvent
    {
        public uint turn;
        public string kind;
        public string name;
        public int x;
        public int y;
    }

    public uint version;
    public string player_data;
    public List<ReplayEvent> events = new List<ReplayEvent>();

    /// <summary>
    /// Index of the next event to play. It only ever grows, so an instance plays its events once.
    /// </summary>
    private int m_next;
    private int m_deploys;
    private int m_spells;
    private int m_failed;

    public bool VersionAllowed()
    {
        return GameManager.CoreData != null && version == GameManager.CoreData.replay_version;
    }

    public PlayerData ParsePlayerData()
    {
        if (string.IsNullOrEmpty(player_data))
            return null;
        try
        {
            return JsonConvert.DeserializeObject<PlayerData>(player_data);
        }
        catch (JsonException e)
        {
            Debug.LogWarning("ReplayData: bad player data: " + e.Message);
            return null;
        }
    }

    public bool BufferExhausted()
    {
        return events == null || m_next >= events.Count;
    }

    // The turn of the next action to play.
    public uint GetCurrentTurn()
    {
        // Indexes the list directly, so it must not be called once BufferExhausted is true.
        return events[m_next].turn;
    }

    public void ParseAndExecuteNextEvent()
    {
        // The cursor advances before the event is tried, so a failed event is counted and skipped
        // rather than retried.
        ReplayEvent e = events[m_next++];
        IntVector2 tile = new IntVector2(e.x, e.y);
        bool done = false;
        if (e.kind == c_KIND_DEPLOY && GameManager.CreatureManager != null)
        {
            Creature creature = GameManager.CreatureManager.SpawnCreature(e.name, SpawnType.ST_DEPLOY, tile, Creature.TeamType.Offensive);
            if (creature != null)
            {
                if (GameManager.CombatManager != null)
                    GameManager.CombatManager.OnCreatureDeployed(creature);
                m_deploys++;
                done = true;
            }
        }
        else if (e.kind == c_KIND_SPELL && GameManager.Spellbook != null && GameManager.CurrentPlayer != null)
        {
            // The spell is cast at the player's own tier for that spell name. ActiveSpell is used
            // only when CastSpell returns true.
            if (GameManager.Spellbook.CastSpell(e.name, tile, GameManager.CurrentPlayer.GetSpellTier(e.name)))
            {
                GameManager.Spellbook.ActiveSpell.CastAt(tile);
                m_spells++;
                done = true;
            }
        }
        // An unknown kind, a missing manager or player, and a spawn or cast that fails all end up
        // here.
        if (!done)
        {
            m_failed++;
            Debug.LogWarning("ReplayData: could not play " + e.kind + " " + e.name + " at turn " + e.turn);
        }
    }

    public void DumpReplayMetrics()
    {
        int total = events != null ? events.Count : 0;
        // For example, 10 events with 7 played report "3 left".
        Debug.Log("Replay metrics: " + total + " events, " + m_next + " played (" + m_deploys + " deploys, " + m_spells + " spells, "
            + m_failed + " failed), " + (total - m_next) + " left");
    }
}
