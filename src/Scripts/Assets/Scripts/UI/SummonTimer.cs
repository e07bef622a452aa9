/*
 * Shows the summon timer for a portal's creature, taking both the creature and the timer from the
 * portal; a null portal clears the creature and hides the widget.
 */
using UnityEngine;

public class SummonTimer : SecondaryTimer {
    private string m_creature = string.Empty;
    public string Creature { get { return m_creature; } }

    protected override string SpriteName { get { return DkUtil.GetCreatureSpriteName(m_creature, false); } }

    public void SetPortal(PlayerData.Portal portal) {
        if (portal != null) {
            m_creature = portal.creature_type;
            m_timer = portal.summon_timer;
            UpdateIcon();
            UpdateTimer();
        } else {
            m_creature = string.Empty;
            gameObject.SetActive(false);
        }
    }
}
