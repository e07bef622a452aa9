/*
 * Shows training progress for a creature using a supplied AdjustableTimer, and while that timer is
 * active asks the current player to update creature training every frame.
 */
using UnityEngine;

public class TrainTimer : SecondaryTimer {
    private string m_creature = string.Empty;
    public string Creature { get { return m_creature; } }

    protected override string SpriteName { get { return DkUtil.GetCreatureSpriteName(m_creature, false); } }

    public void SetTrainCreature(string creature, AdjustableTimer timer) {
        if (!string.IsNullOrEmpty(creature)) {
            m_creature = creature;
            m_timer = timer;
            UpdateIcon();
            UpdateTimer();
            gameObject.SetActive(true);
        } else {
            gameObject.SetActive(false);
        }
    }

    protected override void Update() {
        // The base update runs first, so the display is refreshed or the object hidden before
        // training is updated.
        base.Update();
        if (GameManager.CurrentPlayer == null) {
            return;
        }
        if (m_timer.IsActive) {
            GameManager.CurrentPlayer.UpdateTrainingCreature();
        }
    }
}
