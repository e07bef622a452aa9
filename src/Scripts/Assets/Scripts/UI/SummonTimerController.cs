/*
 * Shows up to four floating summon timers, one per portal index, each placed on a different side
 * of this building. Full portal lists from player data fill the slots in list order and hide any
 * remaining ones. Creature manager events start, spawn or cancel a single slot by its portal
 * index. Timers are created lazily, added to the timer panel, and hidden through SetActive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SummonTimerController : SecondaryTimerController {
    public SummonTimer Prefab;
    private SummonTimer[] m_timers;

    private void Start() {
        if (!InternalStart()) {
            return;
        }
        // Fixed at four slots, so SetData ignores any portals past the fourth.
        m_timers = new SummonTimer[4];
        if (GameManager.CurrentPlayer != null) {
            SetData(GameManager.CurrentPlayer.portals);
        }
    }

    private void SetData(List<PlayerData.Portal> portals) {
        // i counts the slots filled from the list. For example, with two portals, slots 0 and 1
        // are set and the loop below hides slots 2 and 3.
        uint i = 0;
        foreach (PlayerData.Portal portal in portals) {
            if (i >= m_timers.Length) {
                break;
            }
            SetPortalData(portal, i);
            i++;
        }
        for (; i < m_timers.Length; i++) {
            // Only slots that were already created are hidden; empty slots stay uncreated.
            if (m_timers[i] != null) {
                m_timers[i].gameObject.SetActive(false);
            }
        }
    }

    public override bool IsTimerShowing() {
        if (m_timers == null) {
            return false;
        }
        // Returns true as soon as any created timer is both active and has its panel enabled.
        foreach (SummonTimer timer in m_timers) {
            if (timer != null) {
                if (timer.gameObject.activeSelf && timer.GetComponent<UIPanel>().enabled) {
                    return true;
                }
            }
        }
        return false;
    }

    private void ClientNet_OnPlayerReceived(PlayerData data) {
        SetData(data.portals);
    }

    private void CreatureManager_PortalStartedSpawning(string creatureType, uint portalIndex) {
        // Looks up the portal in the current player's list using the index from the event.
        SetPortalData(GameManager.CurrentPlayer.portals[(int)portalIndex], portalIndex);
    }

    private void CreatureManager_PortalSpawned(Creature creature, uint portalIndex) {
        // A spawned creature ends that portal's summon, so passing null hides its slot.
        SetPortalData(null, portalIndex);
    }

    private void CreatureManager_PortalCanceled(string creatureType, uint portalIndex) {
        SetPortalData(null, portalIndex);
    }

    protected override void RegisterForEvents(bool register) {
        if (register) {
            if (GameManager.CreatureManager != null) {
                GameManager.CreatureManager.PortalStartedSpawning += CreatureManager_PortalStartedSpawning;
                GameManager.CreatureManager.PortalSpawned += CreatureManager_PortalSpawned;
                GameManager.CreatureManager.PortalCanceled += CreatureManager_PortalCanceled;
            }
            ClientNet.OnPlayerReceived += ClientNet_OnPlayerReceived;
        } else {
            if (GameManager.CreatureManager != null) {
                GameManager.CreatureManager.PortalStartedSpawning -= CreatureManager_PortalStartedSpawning;
                GameManager.CreatureManager.PortalSpawned -= CreatureManager_PortalSpawned;
                GameManager.CreatureManager.PortalCanceled -= CreatureManager_PortalCanceled;
            }
            ClientNet.OnPlayerReceived -= ClientNet_OnPlayerReceived;
        }
    }

    private void SetPortalData(PlayerData.Portal portal, uint portalIndex) {
        SummonTimer timer = GetTimer(portalIndex);
        // A null portal, or being in the main tutorial, hides the slot.
        if (portal == null || DkUtil.InMainTutorial) {
            timer.gameObject.SetActive(false);
        } else {
            timer.gameObject.SetActive(true);
            timer.SetPortal(portal);
        }
    }

    private SummonTimer GetTimer(uint portalIndex) {
        if (m_timers[portalIndex] == null) {
            SummonTimer timer = (SummonTimer)Instantiate(Prefab);
            timer.gameObject.SetActive(false);
            PanelManager.AddToPanel(timer.gameObject, PanelManager.Panel.Timer);
            // Vector3 is a struct, so the offset is copied, edited and then written back to
            // FloatingController.
            Vector3 pos = timer.FloatingController.worldOffset;
            // Slots 0 and 1 sit at plus and minus this distance on z, and slots 2 and 3 at plus
            // and minus on x. For example, a footprint y of 4 gives 1.25.
            float timerPos = m_building.TileFootprint.y / 2 - .75f;
            switch (portalIndex) {
                case 0:
                    pos.z = timerPos;
                    break;
                case 1:
                    pos.z = -timerPos;
                    break;
                case 2:
                    pos.x = timerPos;
                    break;
                case 3:
                    pos.x = -timerPos;
                    break;
            }
            timer.FloatingController.worldOffset = pos;
            timer.FloatingController.AttachedObject = gameObject;
            m_timers[portalIndex] = timer;
        }
        return m_timers[portalIndex];
    }

    /// <summary>
    /// Returns the first created timer whose Creature equals the given name, or null if none
    /// matches.
    /// </summary>
    private SummonTimer GetTimerForCreature(string creature) {
        foreach (SummonTimer timer in m_timers) {
            if (timer != null && timer.Creature.Equals(creature)) {
                return timer;
            }
        }
        return null;
    }
}
