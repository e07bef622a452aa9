/*
 * Shows one floating research timer attached to this building. The timer is created lazily from
 * the prefab and hidden or shown by toggling its UIPanel, while the GameObject stays active. Start
 * seeds it from the current player. After that, research started or ended events and received
 * player data keep it in sync, and Update hides it while the building moves or shows a resource
 * icon. Listeners of OnSecondaryTimerShowing are told when research visibility changes.
 */
using UnityEngine;

public class ResearchTimerController : SecondaryTimerController {
    public ResearchTimer Prefab;
    private ResearchTimer m_timer;

    private void Start() {
        if (!InternalStart()) {
            return;
        }
        if (GameManager.CurrentPlayer != null) {
            SetData(GameManager.CurrentPlayer.research_spell, GameManager.CurrentPlayer.research_spell_start_time);
        }
    }

    private void Update() {
        // While the panel is disabled, the else branch re-runs SetData every frame. As a result, a
        // timer hidden for moving or a resource icon reappears on the first frame those conditions
        // clear, provided a research spell is still set.
        if (m_timer != null && m_building != null && (m_building.IsMoving || m_building.BuildingController.IsResourceIconShowing())) {
            m_timer.gameObject.GetComponent<UIPanel>().enabled = false;
        } else if (m_timer != null && m_timer.gameObject.GetComponent<UIPanel>().enabled == false && GameManager.CurrentPlayer != null) {
            SetData(GameManager.CurrentPlayer.research_spell, GameManager.CurrentPlayer.research_spell_start_time);
        }
    }

    private void SetData(string researchSpell, long researchStartTime = 0) {
        ResearchTimer timer = GetTimer();
        if (timer == null) {
            return;
        }
        // An empty spell name or a missing building hides the panel instead of starting a
        // countdown.
        if (string.IsNullOrEmpty(researchSpell) || m_building == null) {
            timer.gameObject.GetComponent<UIPanel>().enabled = false;
        } else {
            timer.gameObject.GetComponent<UIPanel>().enabled = true;
            // Pushes the timer toward the building's far edge, at half the footprint depth minus
            // 0.75. For example, a footprint y of 4 gives a z offset of 1.25.
            m_timer.FloatingController.worldOffset.z = m_building.TileFootprint.y / 2 - .75f;
            timer.SetResearchSpell(researchSpell, researchStartTime);
        }
    }

    public override bool IsTimerShowing() {
        // Counts as showing only when the timer exists, its object is active, and its panel is
        // enabled.
        return m_timer != null && m_timer.gameObject.activeSelf && m_timer.GetComponent<UIPanel>().enabled;
    }

    private void CurrentPlayer_ResearchSpellStarted() {
        SetData(GameManager.CurrentPlayer.research_spell, GameManager.CurrentPlayer.research_spell_start_time);
        // Listeners receive whether a research spell is set after the update, not just true.
        if (OnSecondaryTimerShowing != null) {
            OnSecondaryTimerShowing(!string.IsNullOrEmpty(GameManager.CurrentPlayer.research_spell));
        }
    }

    private void CurrentPlayer_ResearchSpellEnded() {
        m_timer.gameObject.GetComponent<UIPanel>().enabled = false;
        if (OnSecondaryTimerShowing != null) {
            OnSecondaryTimerShowing(false);
        }
    }

    private void ClientNet_OnPlayerReceived(PlayerData data) {
        SetData(data.research_spell, data.research_spell_start_time);
    }

    /// <summary>
    /// Unregistering removes exactly the handlers that registering added. Player events are only
    /// touched if a current player exists at that moment.
    /// </summary>
    protected override void RegisterForEvents(bool register) {
        if (register) {
            if (GameManager.CurrentPlayer != null) {
                GameManager.CurrentPlayer.ResearchSpellStarted += CurrentPlayer_ResearchSpellStarted;
                GameManager.CurrentPlayer.ResearchSpellEnded += CurrentPlayer_ResearchSpellEnded;
            }
            ClientNet.OnPlayerReceived += ClientNet_OnPlayerReceived;
        } else {
            if (GameManager.CurrentPlayer != null) {
                GameManager.CurrentPlayer.ResearchSpellStarted -= CurrentPlayer_ResearchSpellStarted;
                GameManager.CurrentPlayer.ResearchSpellEnded -= CurrentPlayer_ResearchSpellEnded;
            }
            ClientNet.OnPlayerReceived -= ClientNet_OnPlayerReceived;
        }
    }

    private ResearchTimer GetTimer() {
        if (m_timer == null) {
            // New timers start hidden and follow this GameObject through FloatingController.
            m_timer = (ResearchTimer)Instantiate(Prefab);
            m_timer.gameObject.GetComponent<UIPanel>().enabled = false;
            m_timer.FloatingController.AttachedObject = gameObject;
        }
        return m_timer;
    }
}
