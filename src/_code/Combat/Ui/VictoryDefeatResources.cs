/*
 * Animates the post-battle resource panel: SetContent builds a starting total with every
 * non-premium bonus taken out and subscribes to the star-display event, which (or RevealWidget)
 * starts the RevealBonus coroutine. That coroutine reveals the starting total, then steps through
 * each non-premium bonus: it shows the bonus label and meters, adds the bonus back into the
 * running total and tweens the total up while the bonus counts down to zero. When the bonus label
 * finishes hiding, OnBonusRevealComplete calls OnFinished. ShowFinalContent skips all of this and
 * shows the full total. The premium opt-in bonus is left out of the reveal and is handled by
 * ShowPremiumPayout followed by TweenPremiumPayout.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using dkprotocol;
/// <summary>
/// This widget shows the list of resources gathered from a battle. Displays the bonus stages and the final total.
/// </summary>
public class VictoryDefeatResources : VictoryDefeatWidget {
    /// <summary>
    ///External Hookups
    /// </summary>
    public TweenAlpha BonusLabelReveal;
    /// <summary>
    /// Its text comes from the UI string table, keyed by the current bonus type in upper case.
    /// </summary>
    public UILabel BonusLabel;
    public UILabel LootLabel; //Your Loot
    public VictoryDefeatResourceGrid TotalResources;
    public VictoryDefeatResourceGrid BonusResources;
    /// <summary>
    /// Played in list order, up to the star count worked out from the summary.
    /// </summary>
    public List<TweenScale> StarBounces;
    /// <summary>
    /// Cleared at the end of every ShowCurrentBonusMeters call and in HideBonus, so it only stops a
    /// second tick start/stop pair within one bonus.
    /// </summary>
    public bool AudioTicksArePlaying;
    /// <summary>
    /// These delays are in seconds and set the pacing between the steps of RevealBonus.
    /// </summary>
    public float ResourceRevealDelay = .3F;
    public float BonusRevealDelay = .5F;
    public float LabelToNumbersDelay = .1F;
    public float NumbersToCountdownDelay = .4F;
    public float NextBonusDelay = .3F;
    /// <summary>
    /// Running total: it starts at the pre-bonus value and grows as each bonus is added during the
    /// reveal.
    /// </summary>
    private CombatSummary.ResourceBonus m_totalResources;
    /// <summary>
    /// The bonus on screen now. InitBonus overwrites its fields in place, while ShowPremiumPayout
    /// replaces the reference.
    /// </summary>
    private CombatSummary.ResourceBonus m_bonusResources;
    /// <summary>
    /// Chooses the bonus label text and whether stars bounce.
    /// </summary>
    private string m_bonusType = string.Empty;
    private float m_totalResourcesRevealDuration;

    public void Awake() {
    }
    
    /// <summary>
    /// SetContent also calls InitComponents, so the grids are reset again whenever new content
    /// arrives.
    /// </summary>
    public void Start() {
        InitComponents();
    }

    public void OnEnable() {
        // Keeps the loot label hidden until RevealBonus shows it with the total.
        LootLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Set initial visuals
    /// </summary>
    public void InitComponents() {
        BonusLabel.text = string.Empty;
        LootLabel.gameObject.SetActive(false);
        BonusLabel.gameObject.SetActive(false);
        BonusResources.HideResources();
        TotalResources.HideResources();
        // The visible resource set is applied before the values are written.
        TotalResources.SetVisibleResources(m_combatSummary);
        BonusResources.SetVisibleResources(m_combatSummary);
        TotalResources.SetResources(m_totalResources);
        BonusResources.SetResources(m_bonusResources);
    }

    /// <summary>
    /// A null summary leaves the widget untouched.
    /// </summary>
    public override void SetContent(CombatSummary summary) {
        m_combatSummary = summary;
        if (m_combatSummary != null) {
            m_skipReveal = false;
            RegisterForEvents(true);
            // Fresh bonus objects are needed before InitTotals, which writes into
            // m_totalResources. InitTotals must also run before InitComponents so the grids
            // receive the pre-bonus values.
            m_bonusResources = new CombatSummary.ResourceBonus();
            m_totalResources = new CombatSummary.ResourceBonus();
            InitTotals(true);
            InitComponents();
            ShowWidget();
        }
    }

    /// <summary>
    /// Shows the full total with bonuses included and no animation. It relies on m_totalResources
    /// having already been created by SetContent.
    /// </summary>
    public override void ShowFinalContent(CombatSummary summary) {
        m_combatSummary = summary;
        if (m_combatSummary != null) {
            ShowWidget();
            BonusResources.HideResources();
            BonusLabel.gameObject.SetActive(false);
            InitTotals(false);
            TotalResources.SetTweenTargets(m_totalResources);
            TotalResources.ShowResources();
            TotalResources.SetResources(m_totalResources);
        }
    }

    public override void HideWidget() {
        TotalResources.HideResources();
        BonusResources.HideResources();
    }

    public override void RevealWidget() {
        StartRevealBonus();
    }

    /// <summary>
    /// Stops the reveal coroutine and plays the bonus label in reverse. The flag also ends the
    /// RevealBonus loop at its next check if the reveal restarts.
    /// </summary>
    public override void SkipReveal() {
        StopAllCoroutines();
        m_skipReveal = true;
        BonusLabelReveal.Reset();
        BonusLabelReveal.Play(false);
        TotalResources.SkipResourceTween();
        BonusResources.SkipResourceTween();
    }

    protected override void RegisterForEvents(bool register) {
        if (register) {
            // The total grid's countdown finishing reports the widget as finished.
            TotalResources.OnCountdownFinished += OnFinished;
            // StartRevealBonus unsubscribes itself, so this handler runs once for each
            // registration.
            VictoryDefeatIcons.BonusStarDisplayCompleted += StartRevealBonus;
        }
        else {
            TotalResources.OnCountdownFinished -= OnFinished;
            VictoryDefeatIcons.BonusStarDisplayCompleted -= StartRevealBonus;
        }
    }

    /// <summary>
    /// Show the premium payout resources for premium battles
    /// </summary>
    public void ShowPremiumPayout() {
        // If more than one premium opt-in entry exists, the loop keeps the last one.
        CombatSummary.ResourceBonus premiumPayout = null;
        if (m_combatSummary != null) {
            foreach (CombatSummary.ResourceBonus bonus in m_combatSummary.resource_bonuses) {
                if (bonus.type == "SCOREBOARD_RESOURCE_BONUS_DK_PREMIUM_OPT_IN") {
                    premiumPayout = bonus;
                }
            }
        }
        
        LootLabel.gameObject.SetActive(false);

        // With no premium entry, an all-default bonus is shown as the potential payout.
        if (premiumPayout == null) { //This is the case that we did not opt into a premium battle.  Therefore we have a potential payout of 0
            premiumPayout = new CombatSummary.ResourceBonus();
        }

        m_bonusResources = premiumPayout;
        BonusResources.SetMetersForUnearnedValues(m_bonusResources);
        BonusResources.ShowResources();
    }

    /// <summary>
    /// Tween the premium payout resources to total resources
    /// </summary>
    public void TweenPremiumPayout() {
        // Expects ShowPremiumPayout to have run first, or else this adds whichever bonus was shown
        // last. The bonus grid counts down to zero while the total counts up.
        AddBonusToTotal(m_bonusResources);
        TotalResources.SetTweenTargets(m_totalResources);
        BonusResources.SetTweenTargets(new CombatSummary.ResourceBonus());
        StartCoroutine(PremiumPayout());
    }

    private IEnumerator PremiumPayout() {
        TotalResources.TweenToTargets();
        BonusResources.TweenToTargets();
        // The bonus grid is hidden only once the tween has had its full duration.
        yield return new WaitForSeconds(TotalResources.TweenDuration);
        BonusResources.HideResources();
    }

    public void InitBonus(int index) {
        // The index must be valid for resource_bonuses. Fields are copied into the existing
        // m_bonusResources object, while the bonus grid is given the list entry itself.
        CombatSummary.ResourceBonus bonus = m_combatSummary.resource_bonuses[index];
        m_bonusType = m_combatSummary.resource_bonuses[index].type;
        m_bonusResources.gold = bonus.gold;
        m_bonusResources.stone = bonus.stone;
        m_bonusResources.points = bonus.points;
        m_bonusResources.gems = bonus.gems;
        BonusResources.SetResources(m_combatSummary.resource_bonuses[index]);
    }

    /// <summary>
    /// Update total display with total resources from battle
    /// </summary>
    private void InitTotals(bool usePreBonusTotal) {
        // Gold and stone are cast to unsigned here, and negative values are handled just below.
        m_totalResources.gold = (uint)m_combatSummary.gold;
        m_totalResources.stone = (uint)m_combatSummary.stone;
        m_totalResources.points = m_combatSummary.battle_points_delta;
        m_totalResources.gems = m_combatSummary.gems;

        // A negative amount sets the meter to its negative display and stores the magnitude. For
        // example, gold of -250 is stored as 250.
        if (m_combatSummary.gold < 0) {
            TotalResources.SetMeterForNegativeValues(ResourceMeter.Resource.Gold);
            //If we just have a negative value, calc the real total for the meter.
            m_totalResources.gold = (uint)Mathf.Abs(m_combatSummary.gold);
        }

        if (m_combatSummary.stone < 0) {
            TotalResources.SetMeterForNegativeValues(ResourceMeter.Resource.Stone);
            //If we just have a negative value, calc the real total for the meter.
            m_totalResources.stone = (uint)Mathf.Abs(m_combatSummary.stone);
        }

        //When we init for a recap we need to start the total meter with the value it was BEFORE adding bonuses.  
        //Since the count up resets for the final count.
        if (usePreBonusTotal) {
            // Premium opt-in entries are left out because TweenPremiumPayout adds them separately.
            // Example: gold 1000 with bonuses of 200 and 100 starts at 700, and the reveal adds
            // them back to 1000.
            CombatSummary.ResourceBonus bonusTotals = new CombatSummary.ResourceBonus();
            foreach (CombatSummary.ResourceBonus bonus in m_combatSummary.resource_bonuses) {
                if (bonus.type == "SCOREBOARD_RESOURCE_BONUS_DK_PREMIUM_OPT_IN") {
                    continue; //This is valid for the premium payout bonus type.  Do nothing.
                }
                bonusTotals.gold += bonus.gold;
                bonusTotals.stone += bonus.stone;
                bonusTotals.gems += bonus.gems;
                bonusTotals.points += bonus.points;
            }

            m_totalResources.gold -= bonusTotals.gold;
            m_totalResources.stone -= bonusTotals.stone;
            m_totalResources.points -= bonusTotals.points;
            m_totalResources.gems -= bonusTotals.gems;
        }
    }

    private IEnumerator RevealBonus() {
        //First show total
        int i = 0;
        // The sequence is: a delay, the total reveal, then a pause for the reveal's length plus
        // BonusRevealDelay before the first bonus.
        yield return new WaitForSeconds(ResourceRevealDelay);
        m_totalResourcesRevealDuration = TotalResources.PlayReveal();
        LootLabel.gameObject.SetActive(true);
        yield return new WaitForSeconds(m_totalResourcesRevealDuration + BonusRevealDelay);
        //hide the bonus for a second
        LootLabel.gameObject.SetActive(false);
        // Counts non-premium bonuses. If it stays zero, the reveal completes at once instead of
        // going through HideBonus.
        uint bonusesDisplayed = 0;
        for (int j=0; j < m_combatSummary.resource_bonuses.Count; j++) {
            // Lets SkipReveal end the loop between bonuses.
            if (m_skipReveal) {
                yield break;
            }
            if (m_combatSummary.resource_bonuses[j].type == "SCOREBOARD_RESOURCE_BONUS_DK_PREMIUM_OPT_IN") {
                continue; //This is valid for the premium payout bonus type.  Do nothing.
            }
            bonusesDisplayed++;
            InitBonus(j);
            SetBonusLabel(m_bonusType);
            BonusLabel.gameObject.SetActive(true);
            BonusLabelReveal.Reset();
            BonusLabelReveal.Play(true);
            // Clearing the callback keeps this forward play from completing the widget. HideBonus
            // sets the callback only after the last bonus.
            BonusLabelReveal.callWhenFinished = string.Empty;
            BonusResources.ShowResources();
            // All meters are hidden first, and ShowCurrentBonusMeters then shows only the non-zero
            // ones.
            for (i = 0; i < BonusResources.Meters.Count; i++) {
                BonusResources.Meters[i].gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(BonusLabelReveal.duration + LabelToNumbersDelay);
            ShowCurrentBonusMeters(m_bonusResources);
            // The bonus is added before the targets are set, so the total tweens to its new value
            // while the bonus tweens to zero.
            AddBonusToTotal(m_bonusResources);
            TotalResources.SetTweenTargets(m_totalResources);
            BonusResources.SetTweenTargets(new CombatSummary.ResourceBonus());
            yield return new WaitForSeconds(NumbersToCountdownDelay);
            TotalResources.TweenToTargets();
            BonusResources.TweenToTargets();
            PlayStarsIfNeeded();
            // Waits for the tween and then NextBonusDelay before the next bonus.
            yield return new WaitForSeconds(TotalResources.TweenDuration);
            yield return new WaitForSeconds(NextBonusDelay);
        }
        if (bonusesDisplayed == 0) {
            OnBonusRevealComplete();
            yield break;
        }
        //Hide Bonus
        HideBonus();
    }

    private void AddBonusToTotal(CombatSummary.ResourceBonus source) {
        m_totalResources.gold += source.gold;
        m_totalResources.stone += source.stone;
        m_totalResources.points += source.points;
        m_totalResources.gems += source.gems;
    }

    /// <summary>
    /// Shows the meter for each non-zero resource. It posts at most one tick pair per call: a start
    /// delayed by NumbersToCountdownDelay, which matches the wait before the tween, and a stop
    /// after TweenDuration.
    /// </summary>
    private void ShowCurrentBonusMeters(CombatSummary.ResourceBonus resourceBonus) {
        if (resourceBonus.gold != 0) {
            BonusResources.GoldMeter.gameObject.SetActive(true);
            if (!AudioTicksArePlaying) {
                AudioController.PostEvent(AudioController.Ui.DigitTickStart, NumbersToCountdownDelay);
                AudioController.PostEvent(AudioController.Ui.DigitTickStop, TotalResources.TweenDuration);
                AudioTicksArePlaying = true;
            }
        }
        if (resourceBonus.stone != 0) {
            BonusResources.StoneMeter.gameObject.SetActive(true);
            if (!AudioTicksArePlaying) {
                AudioController.PostEvent(AudioController.Ui.DigitTickStart, NumbersToCountdownDelay);
                AudioController.PostEvent(AudioController.Ui.DigitTickStop, TotalResources.TweenDuration);
                AudioTicksArePlaying = true;
            }
        }
        if (resourceBonus.points != 0) {
            BonusResources.PointsMeter.gameObject.SetActive(true);
            if (!AudioTicksArePlaying) {
                AudioController.PostEvent(AudioController.Ui.DigitTickStart, NumbersToCountdownDelay);
                AudioController.PostEvent(AudioController.Ui.DigitTickStop, TotalResources.TweenDuration);
                AudioTicksArePlaying = true;
            }
        }
        if (resourceBonus.gems != 0) {
            BonusResources.GemsMeter.gameObject.SetActive(true);
            if (!AudioTicksArePlaying && resourceBonus.gems < 3) {
                AudioController.PostEvent(AudioController.Ui.DigitTickStop, NumbersToCountdownDelay);
                AudioController.PostEvent(AudioController.Ui.DigitTickStop, TotalResources.TweenDuration);
                AudioTicksArePlaying = true;
            }
            else if (!AudioTicksArePlaying) {
                AudioController.PostEvent(AudioController.Ui.DigitTickStart, NumbersToCountdownDelay);
                AudioController.PostEvent(AudioController.Ui.DigitTickStop, TotalResources.TweenDuration);
                AudioTicksArePlaying = true;
            }
        }
        // Reset so that the next bonus can post its own ticks.
        AudioTicksArePlaying = false;
    }

    /// <summary>
    /// Hide the bonus meters and labels
    /// </summary>
    private void HideBonus() {
        BonusLabelReveal.Reset();
        BonusLabelReveal.Play(false);
        // The tween calls OnBonusRevealComplete by name once the reverse play ends.
        BonusLabelReveal.callWhenFinished = "OnBonusRevealComplete";
        AudioTicksArePlaying = false;
        BonusResources.HideResources();
    }

    private void SetBonusLabel(string key) {
        // The key is upper-cased before the lookup. For example, a type of "a_b" is looked up as
        // "A_B".
        BonusLabel.text = StringTables.Ui[key.ToUpper()];
    }

    /// <summary>
    /// When the bonus popup finishes
    /// </summary>
    private void OnBonusRevealComplete() {
        // The loot label comes back once the bonuses are gone.
        LootLabel.gameObject.SetActive(true);
        OnFinished();
    }

    private void StartRevealBonus() {
        // Unsubscribing first stops a later star event from restarting the reveal.
        // StopAllCoroutines ends any reveal that is already running.
        VictoryDefeatIcons.BonusStarDisplayCompleted -= StartRevealBonus;
        StopAllCoroutines();
        AudioController.PostEvent(AudioController.Ui.ResourceIcon, 0);
        StartCoroutine(RevealBonus());
    }

    private void PlayStarsIfNeeded() {
        // Stars bounce only for revenge and daily raid bonuses that carry gems.
        if (m_bonusType == "SCOREBOARD_RESOURCE_BONUS_REVENGE" || m_bonusType == "SCOREBOARD_RESOURCE_BONUS_DAILY_RAID") {
            if (m_bonusResources.gems > 0) {
                PlayStarBounce();
            }
        }
    }

    private void PlayStarBounce() {
        uint damagePercent = m_combatSummary.damage_percent;
        // The loop is bounded by both the star count and the number of bounce tweens.
        int starCount = DkUtil.CalculateStars(damagePercent, m_combatSummary.destroyed_heart);
        float duration = .25f;
        for (int i = 0; i < StarBounces.Count && i < starCount; i++) {
            TweenScale bounce = StarBounces[i];
            bounce.duration = duration;
            // Each bounce starts after the one before it, at 0, 0.25 and 0.5 seconds for three
            // stars.
            bounce.delay = i * duration;
            bounce.Reset();
            bounce.Play(true);
        }
    }
}
