/*
 * Shows a countdown for a spell being researched: it stores the spell and a start time, takes the
 * duration from the spell's tiered data, and while a start time is set asks the current player to
 * update research every frame.
 */
using UnityEngine;

public class ResearchTimer : SecondaryTimer {
    private string m_spell = string.Empty;
    public string Spell { get { return m_spell; } }

    protected override string SpriteName { get { return DkUtil.GetSpellSpriteName(m_spell, DkUtil.SpellSpriteType.Default); } }

    public void SetResearchSpell(string spell, long startTime) {
        if (!string.IsNullOrEmpty(spell)) {
            m_spell = spell;
            m_startTime = startTime;
            if (!string.IsNullOrEmpty(m_spell)) {
                var spellData = GameManager.CoreData.GetTieredSpellData(m_spell);
                // Research time is stored in minutes and converted to milliseconds; for example, 5
                // minutes gives 5 * 60 * 1000 = 300000 ms.
                m_durationMS = spellData.research_time_m * 60 * 1000;
            }
            UpdateIcon();
            UpdateTimer();
            gameObject.SetActive(true);
        } else {
            gameObject.SetActive(false);
        }
    }

    protected override void Update() {
        base.Update();
        if (GameManager.CurrentPlayer == null) {
            return;
        }
        if (m_startTime != 0) {
            GameManager.CurrentPlayer.UpdateSpellResearch();
        }
    }
}
