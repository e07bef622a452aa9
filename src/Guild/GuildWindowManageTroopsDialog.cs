/*
 * Start subscribes to the creature grid's click events and to GuildController's army broadcasts;
 * OnEnable and OnDisable then only reset the queue, cooldown overlay and back-key callback. A grid
 * click adds to m_creatureQueue and calls the subclass's Queue, a cancel calls DeQueue once per
 * unit queued, and the action button hands off to SendArmyTransaction. While m_sentMessage is set,
 * input and army broadcasts are ignored until a transaction response arrives; the response is then
 * given to the subclass and the queue emptied.
 */
using System.Collections.Generic;
using dkprotocol;
using UnityEngine;

// Base of the guild troop dialogs (withdraw, donate): creatures are queued on a creature grid, the action button
// sends the queue as one guild army transaction, and a cooldown overlay shows while the dialog's timer runs.
public abstract class GuildWindowManageTroopsDialog : MonoBehaviour
{
    public GuildCreatureGrid CreatureGrid;
    public UILabel CapacityPrompt;
    public UILabel ActionButtonLabel;
    public UIButton ActionButton;
    public GameObject CoolDownOverlay;
    public UILabel CoolDownLabel;
    public UISlider CoolDownSlider;

    /// <summary>
    /// Copied from each GuildArmyReceived broadcast unless m_sentMessage is set.
    /// </summary>
    protected GuildArmyData m_army = new GuildArmyData();
    /// <summary>
    /// One entry per creature type, creature_count counting its clicks; the action button does
    /// nothing while this is empty.
    /// </summary>
    protected List<GuildCreatureCount> m_creatureQueue = new List<GuildCreatureCount>();
    /// <summary>
    /// This base class only resets it to zero, in RefreshQueue; the click limit compares it with
    /// GetMaxQueue.
    /// </summary>
    protected uint m_numQueued;
    /// <summary>
    /// The cooldown seen on the previous frame, so Update can tell when a cooldown starts or ends.
    /// </summary>
    protected float m_countdown;
    /// <summary>
    /// While true, clicks, cancels, the action button and army broadcasts are ignored; only a
    /// transaction response clears it.
    /// </summary>
    protected bool m_sentMessage;

    protected virtual void OnStarted() { }
    protected virtual void OnDestroyed() { }
    protected virtual void OnEnabled() { }
    protected virtual void OnDisabled() { }
    protected virtual void OnUpdated() { }

    protected abstract void RefreshButtons();
    protected abstract void SendArmyTransaction();
    protected abstract void RefreshPrompt();
    protected abstract void RefreshActionButtonText();
    protected abstract float GetCurrentCoolDown();
    protected abstract float GetCooldownPercent();
    protected abstract void Queue(string creature);
    protected abstract void DeQueue(string creature);
    protected abstract uint GetMaxQueue();
    protected abstract void OnCreatureTransactionReceived(GuildArmyTransactionResponse msg);

    private void Start()
    {
        // Subscribed in Start rather than OnEnable, so responses and army updates still arrive
        // while the dialog is hidden.
        CreatureGrid.CreatureClicked += OnCreatureClicked;
        CreatureGrid.CreatureCancelClicked += OnCreatureCancelClicked;
        GuildController.GuildArmyTransactionResponseReceived += GuildController_GuildArmyTransactionResponseReceived;
        GuildController.GuildArmyReceived += GuildController_GuildArmyReceived;
        OnStarted();

        RefreshActionButtonText();
        RefreshButtons();
    }

    private void OnDestroy()
    {
        GuildController.GuildArmyTransactionResponseReceived -= GuildController_GuildArmyTransactionResponseReceived;
        GuildController.GuildArmyReceived -= GuildController_GuildArmyReceived;
        OnDestroyed();
    }

    private void OnEnable()
    {
        BackKeyController.PushNavigationCallback(CloseDialog);
        // Reads the cooldown on opening so the overlay is right at once; Update then reacts only
        // to changes from this value.
        m_countdown = GetCurrentCoolDown();
        CoolDownOverlay.SetActive(m_countdown > 0f);
        RefreshQueue();
        RefreshActionButtonText();
        RefreshButtons();
        OnEnabled();
    }

    private void OnDisable()
    {
        // Emptying the queue here keeps creatures picked but never sent from carrying over to the
        // next opening.
        BackKeyController.RemoveAllLastWithTarget(this);
        RefreshQueue();
        OnDisabled();
    }

    private void Update()
    {
        float coolDown = GetCurrentCoolDown();
        // True only when the cooldown crosses zero, e.g. 3.2 then 0, or 0 then 60, so the buttons
        // refresh once per start or end.
        bool changed = (coolDown > 0f) != (m_countdown > 0f);
        if (coolDown > 0f)
        {
            CoolDownOverlay.SetActive(true);
            // Seconds to milliseconds: 65.5 s becomes 65500.
            CoolDownLabel.text = DkUtil.FormatTimerTextMS((ulong)(coolDown * 1000f));
            CoolDownSlider.sliderValue = GetCooldownPercent();
        }
        else if (m_countdown > 0f)
        {
            HideCoolDownOverlay();
        }

        m_countdown = coolDown;
        if (changed)
        {
            RefreshButtons();
        }
        OnUpdated();
    }

    private void CloseDialog()
    {
        gameObject.SetActive(false);
    }

    protected void HideCoolDownOverlay()
    {
        m_countdown = 0f;
        CoolDownOverlay.SetActive(false);
    }

    protected void SetActionButtonEnabled(bool enabled)
    {
        ActionButton.isEnabled = enabled && !m_sentMessage;
    }

    // Empties the queue (after a transaction, a cancel or on closing).
    protected void RefreshQueue()
    {
        m_creatureQueue.Clear();
        m_numQueued = 0;
        // Every grid button must be a GuildCreatureGridButton, or this cast throws.
        foreach (CreatureGridButton button in CreatureGrid.Buttons)
        {
            ((GuildCreatureGridButton)button).CancelButton.SetActive(false);
        }
        RefreshPrompt();
    }

    private void OnCreatureClicked(CreatureGridButton button)
    {
        // A click counts only with nothing pending, the button enabled and fewer than GetMaxQueue
        // queued.
        if (m_sentMessage || !button.IsEnabled() || m_numQueued >= GetMaxQueue())
        {
            return;
        }

        // Repeated clicks grow one entry: three clicks on a creature give creature_count 3, not
        // three entries.
        GuildCreatureCount queued = m_creatureQueue.Find(c => c.creature_type == button.Creature);
        if (queued == null)
        {
            queued = new GuildCreatureCount { creature_type = button.Creature, creature_count = 0 };
            m_creatureQueue.Add(queued);
        }
        queued.creature_count++;
        Queue(button.Creature);

        RefreshPrompt();
        RefreshButtons();
    }

    private void OnCreatureCancelClicked(GuildCreatureGridButton button)
    {
        GuildCreatureCount queued = m_creatureQueue.Find(c => c.creature_type == button.Creature);
        if (queued == null || m_sentMessage)
        {
            return;
        }

        // DeQueue runs once per queued unit so each Queue call is undone; a count of 3 gives three
        // calls.
        for (uint i = 0; i < queued.creature_count; i++)
        {
            DeQueue(button.Creature);
        }
        m_creatureQueue.Remove(queued);
        button.CancelButton.SetActive(false);
        button.SetCreatureCountInQueue(0);

        RefreshPrompt();
        RefreshButtons();
    }

    private void OnActionButtonClicked()
    {
        if (m_sentMessage || m_creatureQueue.Count == 0)
        {
            return;
        }
        SendArmyTransaction();
        SetActionButtonEnabled(false);
    }

    private void GuildController_GuildArmyTransactionResponseReceived(GuildArmyTransactionResponse msg)
    {
        // Responses arriving while this dialog has nothing pending are ignored.
        if (!m_sentMessage)
        {
            return;
        }
        m_sentMessage = false;

        // The subclass sees the response before the queue is emptied, so it can still read
        // m_creatureQueue.
        OnCreatureTransactionReceived(msg);
        RefreshQueue();
        RefreshButtons();
    }

    private void GuildController_GuildArmyReceived(GuildArmyData army)
    {
        if (m_sentMessage)
        {
            return;
        }
        m_army.Set(army);
        RefreshButtons();
    }
}
