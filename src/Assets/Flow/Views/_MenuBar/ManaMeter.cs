/*
 * Extends ResourceMeter to show the player's mana and offer a gem-priced refill. OnEnable decides
 * visibility. In replays the parent is hidden, and in PvP raids the meter hides when the challenge
 * mana override is zero or less, or else shows without a purchase button. Otherwise the meter
 * waits inactive until MaxManaChanged reports a positive maximum. The add button reveals a
 * purchase button that hides itself after a timeout; buying sends the purchase message, refills
 * mana locally and deducts gems.
 */
using UnityEngine;
using dkprotocol;

public class ManaMeter : ResourceMeter
{
    // named by widget
    public GameObject PurchaseButton;
    public UITweenGroup PurchaseButtonReveal;
    public UIResourceDisplay ResourceDisplay;

    // tweakables
    public float PurchaseButtonTimeoutS;
    public Color EmptyIconTint;

    // a few things want to show two different message types
    public ValueFormat Format;
    public enum ValueFormat
    {
        Generic,
        Mana,
    }

    // local
    bool m_previouslyPurchased = false;

    //-------------------------------------------------------------------------
    protected override void OnEnable()
    {
        base.OnEnable();

        // With no current player, only the base class setup runs and no max-mana listener is
        // attached.
        if (GameManager.CurrentPlayer == null)
            return;

        if (DkUtil.IsCurrentGameState<PvpReplayState>())
        {
            // The parent is hidden here, but the method does not return, so the raid checks below
            // still run.
            transform.parent.gameObject.SetActive(false);
        }

        if (DkUtil.IsCurrentGameState<PvpRaidState>() && GameManager.CombatType == CombatType.CombatType_PvpRaid)
        {
            // Just because we want to present this differently, let's not screw with dependencies.
            if (GameManager.CurrentPlayer.challenge_overrides.mana <= 0)
                gameObject.SetActive(false);
            else
                PurchaseButton.gameObject.SetActive(false);
        }
        else
        {
            if (GameManager.CurrentPlayer.MaxMana <= 0)
            {
                // Subscribes before deactivating, so OnLibraryBuilt can bring the meter back once
                // a positive maximum arrives.
                GameManager.CurrentPlayer.MaxManaChanged += OnLibraryBuilt;
                gameObject.SetActive(false);
            }
        }
    }

    //-------------------------------------------------------------------------
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (GameManager.CurrentPlayer != null)
            GameManager.CurrentPlayer.MaxManaChanged -= OnLibraryBuilt;
    }

    //-------------------------------------------------------------------------
    void OnLibraryBuilt(uint maxMana)
    {
        // A zero maximum keeps waiting. The first positive value reactivates the meter, which
        // re-runs OnEnable if its parents are active, and then unsubscribes.
        if (maxMana > 0)
        {
            gameObject.SetActive(true);
            GameManager.CurrentPlayer.MaxManaChanged -= OnLibraryBuilt;
        }
    }

    //-------------------------------------------------------------------------
    protected override void OnAddResourcesClicked()
    {
        // do not allow purchases if in tutorial
        if (DkUtil.InMainTutorial)
            return;

        ShowPurchaseResourcesButton();
    }

    //-------------------------------------------------------------------------
    protected override void OnResourcesChanged()
    {
        base.OnResourcesChanged();

        if (gameObject.activeInHierarchy && Interpolate)
        {
            // Stops before starting, so only one interpolation runs; string-based StopCoroutine
            // stops coroutines started with the same string.
            StopCoroutine("InterpolateLabelValue");
            StartCoroutine("InterpolateLabelValue");
        }
        else
        {
            // Coroutines cannot start on an inactive object, so the text is set directly instead.
            ValueLabel.text = FormatValueString(Resources);
        }

        UpdateResourceDisplay(GameManager.CurrentPlayer.GetRefillManaCost());

        // Zero mana grays the icon and tints it with EmptyIconTint; any nonzero amount restores
        // white.
        bool emptyMana = Resources == 0;
        Icon.grayscale = emptyMana;
        Icon.color = emptyMana ? EmptyIconTint : Color.white;

        // After dismissing an open purchase offer, the add button shows only when mana is below
        // maximum and the combat type is not PvpRaid. In CT_PVP it also requires that no purchase
        // has been made yet. For example, 30 of 50 mana in CT_PVP shows it before buying and hides
        // it after.
        HidePurchaseResourcesButton();

        // use this as opportunity to sync ResourceMeter state with AddResourceButton state
        AddResourceButton.gameObject.SetActive((Resources < MaxResources) &&
            ((GameManager.CombatType != CombatType.CT_PVP) || !m_previouslyPurchased) &&
            (GameManager.CombatType != CombatType.CombatType_PvpRaid));
    }

    //-------------------------------------------------------------------------
    protected override string FormatValueString(uint value)
    {
        switch (Format)
        {
            case ValueFormat.Mana:
                // The Mana format inserts the value into the MANA_METER_VALUE entry; any other
                // format falls back to base formatting.
                return StringTables.Ui["MANA_METER_VALUE", value];
        }

        return base.FormatValueString(value);
    }

    //-------------------------------------------------------------------------
    protected override void OnMaxResourcesChanged()
    {
        base.OnMaxResourcesChanged();
        // Re-runs the full resource update, so the label and add-button rule see the new maximum.
        OnResourcesChanged();
    }

    //-------------------------------------------------------------------------
    void ShowPurchaseResourcesButton()
    {
        if (PurchaseButtonReveal != null)
        {
            // The reveal tween is optional; the button is shown with or without it.
            PurchaseButtonReveal.Play();
        }

        PurchaseButton.gameObject.SetActive(true);

        // Cancelling first restarts the timeout on repeated clicks instead of queueing several
        // hides.
        CancelInvoke("HidePurchaseResourcesButton");
        Invoke("HidePurchaseResourcesButton", PurchaseButtonTimeoutS);
    }

    //-------------------------------------------------------------------------
    void HidePurchaseResourcesButton()
    {
        CancelInvoke("HidePurchaseResourcesButton");
        PurchaseButton.SetActive(false);
    }

    //-------------------------------------------------------------------------
    void OnPurchaseResourcesClicked()
    {
        uint cost = GameManager.CurrentPlayer.GetRefillManaCost();
        // In a PvP raid, an unaffordable refill is refused with a centre message before
        // NotifyPurchaseMoreGems is reached.
        if (DkUtil.IsCurrentGameState<PvpRaidState>() && cost > GameManager.CurrentPlayer.gems)
        {
            CenterScreenMessage.QueueCenterMessage(StringTables.Ui.GetValue("CANT_BUY_GEMS_IN_RAID"), false);
            return;
        }
        // When this returns true, the purchase stops here and no resources change.
        if (DkUtil.NotifyPurchaseMoreGems(cost))
            return;

        if (GameManager.CombatManager != null)
        {
            // The combat purchase message is skipped in the main tutorial and in test combat
            // types, but local resources still change below.
            if (!DkUtil.InMainTutorial && !GameManager.IsCombatTypeTest())
            {
                ClientNet.SendEmptyMessageToUEP(MessageType.MsgType_CombatManaPurchase);
                // The logged amount is the missing mana, computed before the refill. For example,
                // max 50 and current 20 logs 30.
                TelemetryManager.LogPurchaseMana(GameManager.CurrentPlayer.MaxMana - GameManager.CurrentPlayer.mana, cost, true);
            }
        }
        else
        {
            ClientNet.SendMessageToUEP(MessageType.MsgType_PurchaseMana, new PurchaseMana(), ClientNet.Compression.None);
            TelemetryManager.LogPurchaseMana(GameManager.CurrentPlayer.MaxMana - GameManager.CurrentPlayer.mana, cost, false);
        }

        // Local resources are updated right after sending, and AddResource receives the full
        // MaxMana as its amount.
        GameManager.CurrentPlayer.AddResource(Resource.Mana, GameManager.CurrentPlayer.MaxMana, "mana");
        GameManager.CurrentPlayer.DeductResource(Resource.Gems, cost, "mana");

        HidePurchaseResourcesButton();
        // Set last, so later resource changes keep the add button hidden in CT_PVP combat.
        m_previouslyPurchased = true;
    }

    //-------------------------------------------------------------------------
    private void UpdateResourceDisplay(uint refillCost)
    {
        // Shows the refill price in gems, cast to int for display. The price is coloured
        // unaffordable when the player's gems fall below it.
        ResourceDisplay.SetResource(Resource.Gems, (int)refillCost);
        ResourceDisplay.SetResourceTextColor(Resource.Gems,
            GameManager.CurrentPlayer.gems < refillCost ? UIResourceDisplay.UnaffordableColor : UIResourceDisplay.AffordableColor);
    }
}
