/*
 * One slot of the spellbook bar, showing either an empty view or a spell's icon, name and mana
 * cost, and casting that spell when clicked. Setting SpellType redraws the widgets, and
 * ButtonEnabled toggles the collider and a dim overlay. After a cast the button stays selected and
 * listens for the spellbook's SpellFinished event, which clears the selection. A second click
 * while selected cancels the spell instead of casting it.
 */
using UnityEngine;

public class SpellbookButton : MonoBehaviour
{
    // named by widget
    public Collider ButtonCollider;
    public UISprite SpellIcon;
    public UISprite Background;
    public UILabel NameLabel;
    public UILabel ManaLabel;
    public UISprite Overlay;
    public GameObject ManaWidget;

    // widgets for empty and filled spellbook buttons
    public GameObject EmptyView;
    public GameObject SpellView;

    public string SpellType
    {
        get { return m_spellType; }
        set
        {
            m_spellType = value;
            UpdateWidgets();
        }
    }
    /// <summary>
    /// Acts only on a real change, so setting the same value again does not toggle the overlay or
    /// the collider.
    /// </summary>
    public bool ButtonEnabled
    {
        get { return m_enabled; }
        set
        {
            if (m_enabled != value)
            {
                m_enabled = value;
                OnEnabledChanged(value);
                ButtonCollider.enabled = value;
            }
        }
    }
    public bool SpellSelected
    {
        get { return m_selected; }
        set
        {
            if (m_selected != value)
            {
                m_selected = value;
            }
        }
    }
    /// <summary>
    /// Reports the background's vertical local scale as the button height.
    /// </summary>
    public float Height
    {
        get { return Background.transform.localScale.y; }
    }

    /// <summary>
    /// Setting this does not redraw anything. The views follow it on the next UpdateWidgets call,
    /// which happens in Awake or when SpellType is set.
    /// </summary>
    public bool Empty
    {
        get { return m_empty; }
        set
        {
            m_empty = value;
        }
    }
    //-------------------------------------------------------------------------
    private string m_spellType;
    private bool m_empty;
    private bool m_selected;
    private bool m_enabled = true;

    //-------------------------------------------------------------------------
    void Awake()
    {
        UpdateWidgets();
    }

    //-------------------------------------------------------------------------
    void OnClick()
    {
        // Cancels only when this button is selected and the spellbook accepts the cancel.
        // Otherwise the click is handled as a new cast.
        if (SpellSelected && GameManager.Spellbook.CancelActiveSpell())
        {
            // cancel spell
            SpellSelected = false;
            GameManager.Spellbook.SpellFinished -= SpellFinished;
        }
        else
        {
            if (GameManager.CombatController != null && GameManager.CombatController.ShowControlIndicators)
            {
                // cancel control mode
                GameManager.CombatController.CancelImmortalControl();
            }

            if (GameManager.Spellbook.CanCastSpell(m_spellType))
            {
                // player may have selected an unpositioned common/rare ability and then shit-clicked an offense icon...
                GameManager.CombatManager.StartCombat(CombatManager.CombatStartReason.CAST_SPELL);

                // request spell
                int tier = 0;
                // Spell types whose name contains "ftue" cast at tier 0; all others use the
                // player's own tier for that spell.
                if (!m_spellType.Contains("ftue"))
                {
                    tier = GameManager.CurrentPlayer.GetSpellTier(m_spellType);
                }
                // Casts at the tile under the screen centre, then subscribes so that SpellFinished
                // can clear the selection.
                GameManager.Spellbook.CastSpell(m_spellType, InputController.GetCenterScreenTile(), tier);
                SpellSelected = true;
                GameManager.Spellbook.SpellFinished += SpellFinished;
            }
        }
    }

    //-------------------------------------------------------------------------
    void UpdateWidgets()
    {
        // A missing type or the Empty flag shows the empty view and hides the overlay.
        if (string.IsNullOrEmpty(m_spellType) || Empty)
        {
            Overlay.gameObject.SetActive(false);
            EmptyView.SetActive(true);
            SpellView.SetActive(false);
        }
        else
        {
            EmptyView.SetActive(false);
            SpellView.SetActive(true);

            if (SpellIcon != null)
            {
                SpellIcon.spriteName = DkUtil.GetSpellSpriteName(m_spellType, DkUtil.SpellSpriteType.Deployable);
            }

            if (NameLabel != null)
            {
                NameLabel.text = DkUtil.GetSpellDisplayName(m_spellType);
            }

            if (ManaLabel != null)
            {
                // Shows 0 when the player has no data for this spell.
                uint cost = 0;
                SpellData spell = GameManager.CurrentPlayer.GetCurrentSpellData(m_spellType);
                if (spell != null)
                {
                    cost = spell.EffectiveManaCost;
                }

                ManaLabel.text = cost.ToString();
            }
        }

        // don't show spell costs during tutorial
        if (DkUtil.InMainTutorial && ManaWidget != null)
            ManaWidget.SetActive(false);
    }

    //-------------------------------------------------------------------------
    void OnEnabledChanged(bool enabled)
    {
        // show the overlay if button is disabled
        if (Overlay != null && !Empty)
        {
            // A disabled slot with a spell shows the overlay. Empty slots never do.
            Overlay.gameObject.SetActive(!enabled);
        }
    }

    //-------------------------------------------------------------------------
    private void SpellFinished(Spell spell)
    {
        // revert state
        SpellSelected = false;
        // Unsubscribes so that the handler runs once per cast.
        GameManager.Spellbook.SpellFinished -= SpellFinished;
    }
}
