/*
 * Shows one floating creature training timer on this building, created lazily and toggled through
 * its UIPanel. The training events are not bound once at startup. Instead, each received player
 * data object has the TrainCreatureStarted and TrainCreatureEnded handlers moved from the current
 * player onto it. RegisterForEvents calls that same handler immediately, passing the current
 * player or null, and Update hides the timer while the building moves.
 */
using UnityEngine;

public class TrainTimerController : SecondaryTimerController {
    public TrainTimer Prefab;
    private TrainTimer m_timer;

    private void Start() {
        if (!InternalStart()) {
            return;
        }
        if (GameManager.CurrentPlayer != null) {
            SetData(GameManager.CurrentPlayer.train_creature, GameManager.CurrentPlayer.train_creature_timer);
        }
    }

    private void Update() {
        // While hidden, the else branch calls SetData every frame, so the timer reappears once
        // moving stops if a creature is still training.
        if (m_timer != null && m_building != null && m_building.IsMoving) {
            m_timer.gameObject.GetComponent<UIPanel>().enabled = false;
        } else if (m_timer != null && m_timer.gameObject.GetComponent<UIPanel>().enabled == false && GameManager.CurrentPlayer != null) {
            SetData(GameManager.CurrentPlayer.train_creature, GameManager.CurrentPlayer.train_creature_timer);
        }
    }

    private void SetData(string trainCreature, AdjustableTimer trainTimer) {
        TrainTimer timer = GetTimer();
        // Without a building nothing changes, so the panel keeps its previous state.
        if (timer != null && m_building != null) {
            if (string.IsNullOrEmpty(trainCreature)) {
                timer.gameObject.GetComponent<UIPanel>().enabled = false;
            } else {
                timer.gameObject.GetComponent<UIPanel>().enabled = true;
                // Offset is half the footprint depth minus 0.75. For example, a footprint y of 4
                // gives 1.25.
                m_timer.FloatingController.worldOffset.z = m_building.TileFootprint.y / 2 - .75f;
                timer.SetTrainCreature(trainCreature, trainTimer);
            }
        }
    }

    public override bool IsTimerShowing() {
        return m_timer != null && m_timer.gameObject.activeSelf && m_timer.GetComponent<UIPanel>().enabled;
    }

    private void CurrentPlayer_TrainCreatureStarted(string creature) {
        // The creature name comes from the event, but the timer is always read from the current
        // player.
        SetData(creature, GameManager.CurrentPlayer.train_creature_timer);
    }

    private void CurrentPlayer_TrainCreatureEnded(string creature) {
        m_timer.gameObject.GetComponent<UIPanel>().enabled = false;
    }

    private void ClientNet_OnPlayerReceived(PlayerData data) {
        if (GameManager.CurrentPlayer != null) {
            // Handlers are removed from the current player before being added to the data object.
            // When the data object is the current player, as in RegisterForEvents, each handler
            // therefore ends up subscribed only once.
            GameManager.CurrentPlayer.TrainCreatureStarted -= CurrentPlayer_TrainCreatureStarted;
            GameManager.CurrentPlayer.TrainCreatureEnded -= CurrentPlayer_TrainCreatureEnded;
        }
        if (data != null) {
            data.TrainCreatureStarted += CurrentPlayer_TrainCreatureStarted;
            data.TrainCreatureEnded += CurrentPlayer_TrainCreatureEnded;
            SetData(data.train_creature, data.train_creature_timer);
        }
    }

    protected override void RegisterForEvents(bool register) {
        if (register) {
            ClientNet.OnPlayerReceived += ClientNet_OnPlayerReceived;
            // Applies the current player's state right away and binds the training events to it.
            ClientNet_OnPlayerReceived(GameManager.CurrentPlayer);
        } else {
            ClientNet.OnPlayerReceived -= ClientNet_OnPlayerReceived;
            // Passing null only detaches the handlers from the current player and leaves the timer
            // as it is.
            ClientNet_OnPlayerReceived(null);
        }
    }

    private TrainTimer GetTimer() {
        if (m_timer == null) {
            m_timer = (TrainTimer)Instantiate(Prefab);
            // The timer starts with its panel disabled and follows this GameObject.
            m_timer.gameObject.GetComponent<UIPanel>().enabled = false;
            m_timer.FloatingController.AttachedObject = gameObject;
        }
        return m_timer;
    }
}
