/*
 * Builds the row of combat spell buttons and keeps their selected and enabled states current.
 * Awake installs a fresh Spellbook on GameManager, and in replays it also deactivates the object.
 * Start filters the spell names from core data, creates one button per name, lays them out and
 * subscribes to mana changes. Each spell-finished or mana-changed event refreshes all stored
 * buttons against the shared Spellbook.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpellbookController : MonoBehaviour
{
    // named by prefab
    public SpellbookButton SpellButtonPrefab;

    // named by widget
    public UIGrid SpellButtonContainer;

    // tweakables
    public float ButtonSpacing;
    public int MininumSlotsToDisplay;
    private const string c_TUTORIAL_RAID_SPELL_NAME = "ftue_cluck_off";
    private const string c_TUTORIAL_DEFENSE_SPELL_NAME = "ftue_dragon_fire";

    /// <summary>
    /// One-shot callback that runs after the next finished spell and is then cleared.
    /// </summary>
    private System.Action m_onSpellFinished;

    // store off spellbook buttons for easy reference
    private List<SpellbookButton> m_buttons = new List<SpellbookButton>();

    //-------------------------------------------------------------------------
    void Awake()
    {
        // A new Spellbook replaces any earlier one on every Awake, including in replays where this
        // object then deactivates.
        GameManager.Spellbook = new Spellbook();

        if (DkUtil.IsCurrentGameState<PvpReplayState>())
        {
            // Returning here leaves SpellFinished unhooked, and the inactive object never runs
            // Start, so no buttons are built.
            gameObject.SetActive(false);
            return;
        }

        GameManager.Spellbook.SpellFinished += OnSpellFinished;
    }

    //-------------------------------------------------------------------------
    void Start()
    {
        // build buttons
        CreateSpellbookButtons();
        // Refreshing immediately makes the buttons reflect current mana and the active spell
        // before any event arrives.
        RefreshSpellbookButtons();

        if (GameManager.CurrentPlayer != null)
        {
            GameManager.CurrentPlayer.ManaChanged += OnPlayerManaChanged;
        }
    }

    //-------------------------------------------------------------------------
    void OnDestroy()
    {
        // Removing a handler that was never added is a no-op in C#, so the replay path is harmless
        // here.
        GameManager.Spellbook.SpellFinished -= OnSpellFinished;

        if (GameManager.CurrentPlayer != null)
        {
            GameManager.CurrentPlayer.ManaChanged -= OnPlayerManaChanged;
        }
    }

    //-------------------------------------------------------------------------
    private void OnSpellFinished(Spell spell)
    {
        RefreshSpellbookButtons();

        if (m_onSpellFinished != null)
        {
            m_onSpellFinished();
            // Cleared after invoking, so the callback fires for one finished spell only.
            m_onSpellFinished = null;
        }
    }

    //-------------------------------------------------------------------------
    private void OnPlayerManaChanged(uint mana)
    {
        RefreshSpellbookButtons();
    }

    //-------------------------------------------------------------------------
    private void CreateSpellbookButtons()
    {
        // first destroy old buttons    
        foreach (SpellbookButton button in m_buttons)
        {
            Destroy(button.gameObject);
        }
        // Clearing the list before rebuilding stops repeated calls from accumulating stale
        // entries.
        m_buttons.Clear();

        if (GameManager.CoreData == null)
        {
            // Without core data no spell can be listed, so the bar stays empty after the old
            // buttons are cleared.
            return;
        }

        List<string> spells = new List<string>();

        // The main tutorial shows at most one scripted spell. It shows the raid spell while
        // scouting the tutorial dungeon, otherwise the defense spell if a defense raid exists, and
        // otherwise none.
        if (DkUtil.InMainTutorial)
        {
            if (MonoSingleton<TutorialController>.Instance.ScoutingTutorialDungeon)
            {
                spells.Add(c_TUTORIAL_RAID_SPELL_NAME);
            }
            else if (GameManager.DefenseRaid != null)
            {
                spells.Add(c_TUTORIAL_DEFENSE_SPELL_NAME);
            }
        }
        else
        {
            foreach (string spell in GameManager.CoreData.spells)
            {
                // With no current player, the known-spell filter is skipped and every core-data
                // spell is considered.
                if (GameManager.CurrentPlayer != null && !GameManager.CurrentPlayer.SpellKnown(spell))
                {
                    continue;
                }

                // filter spells that are not casted by the player
                if (GameManager.DefenseRaid != null && (spell == "disable_trap" || spell == "chain_lightning"))
                {
                    continue;
                }

                SpellData spellData = GameManager.CoreData.GetSpellData(spell);
                // Zero-cost spells are dropped unless the player is scouting the tutorial dungeon
                // or defending. For example, a spell with EffectiveManaCost 0 in an ordinary raid
                // gets no button.
                if (spellData.EffectiveManaCost == 0 &&
                    !MonoSingleton<TutorialController>.Instance.ScoutingTutorialDungeon &&
                    GameManager.DefenseRaid == null)
                {
                    continue;
                }

                spells.Add(spell);
            }
        }

        // create a button for each spell
        foreach (string spellName in spells)
        {
            CreateSpellbookButton(spellName);
        }

        RepositionButtons();
    }

    //-------------------------------------------------------------------------
    private void CreateSpellbookButton(string spellName)
    {
        // instantiate new widget
        SpellbookButton button = (SpellbookButton)Instantiate(SpellButtonPrefab);

        // A null or empty name produces a placeholder slot flagged Empty.
        if (string.IsNullOrEmpty(spellName))
        {
            spellName = "Empty Spell Slot";
            button.Empty = true;
        }

        // new prefab is a child of parent
        button.gameObject.SetActive(true);
        button.transform.parent = SpellButtonContainer.transform;
        button.name = spellName;
        // Assigning transform.parent keeps world-space values, so scale and position are reset
        // afterwards. RepositionButtons later sets only x.
        button.transform.localScale = Vector3.one;
        button.transform.localPosition = Vector3.zero;

        // update widget info
        button.SpellType = spellName; // also updates the widgets

        m_buttons.Add(button);
    }

    //-------------------------------------------------------------------------
    private void RefreshSpellbookButton(SpellbookButton button)
    {
        // if the spell is currently selected ignore the mana
        button.SpellSelected = GameManager.Spellbook.IsActiveSpell(button.SpellType);
        // A selected spell stays enabled even when CanCastSpell fails, for example after mana has
        // dropped.
        button.ButtonEnabled = (button.SpellSelected || GameManager.Spellbook.CanCastSpell(button.SpellType));
    }

    //-------------------------------------------------------------------------
    private void RefreshSpellbookButtons()
    {
        foreach (SpellbookButton button in m_buttons)
        {
            RefreshSpellbookButton(button);
        }
    }

    //-------------------------------------------------------------------------
    private void RepositionButtons()
    {
        // Counts the container's children rather than m_buttons, so any other child of the
        // container is laid out too.
        int numButtonsActive = SpellButtonContainer.transform.childCount;
        float buttonSize = SpellButtonPrefab.Height;
        // Button centres start at half a button height and step by Height + ButtonSpacing. With
        // Height 80 and spacing 10, the x positions are 40, 130 and 220.
        float startPos = buttonSize * 0.5f;

        for (int i = 0; i < numButtonsActive; ++i)
        {
            // layout them out until we run out of slots
            float offset = startPos + (i * (buttonSize + ButtonSpacing));
            Transform child = SpellButtonContainer.transform.GetChild(i);
            var childPos = child.localPosition;
            childPos.x = offset;
            child.localPosition = childPos;
        }
    }
}
