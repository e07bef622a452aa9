using System.Collections.Generic;
using UnityEngine;
using dkprotocol;
/// <summary>
/// Utility object designed to run a column of 4 resources meters
/// </summary>
public class VictoryDefeatResourceGrid : UIGrid {

    public enum ResourceIndexes {
        Gold = 0,
        Stone = 1,
        Points = 2,
        Gems = 3
    }

    /// <summary>
    /// exterior connections
    /// </summary>
    public ResourceMeter GoldMeter;
    public ResourceMeter StoneMeter;
    public ResourceMeter PointsMeter;
    public ResourceMeter GemsMeter;
    public UILabel GoldFullLabel;
    public UILabel StoneFullLabel;
    public GameObject Divider;
    public TweenAlpha ResourceReveal;
    public GameObject ResourcesIcon;
    public List<ResourceMeter> Meters = new List<ResourceMeter>();
    private List<ResourceMeter> m_visibleResourceDisplays = new List<ResourceMeter>();
    public delegate void GridCounterFinished();
    public event GridCounterFinished OnCountdownFinished;
    private CombatSummary.ResourceBonus m_tweenTarget = new CombatSummary.ResourceBonus();
    private float m_minInterpolation = .9F;
    public float TweenDuration {
        // Falls back to 0.9 seconds when no gold meter is assigned.
        get { return GoldMeter != null ? GoldMeter.maxInterpolateDuration : m_minInterpolation; }
    }
    public Color UnearnedResourceColor;
    private string m_DefaultMeterFormat;


    void Awake() {

    }

    /// <summary>
    /// Captures Gold's format key before any minus format can overwrite it. The divider stays
    /// hidden until ShowResources.
    /// </summary>
    public void OnEnable() {
        if (Divider != null) {
            Divider.SetActive(false);
        }
        if (GoldMeter != null) {
            m_DefaultMeterFormat = GoldMeter.InterpolatingMeterFormatKey;
        }
    }

    /// <summary>
    /// Reveal the resources
    /// </summary>
    /// <returns>Length of resource animation</returns>
    public float PlayReveal() {
        ShowResources();
        ResourceReveal.Play(true);
        return ResourceReveal.duration;
    }

    /// <summary>
    /// Sets the resource value of a resource meter. Does not Animate
    /// </summary>
    /// <param name="type">Resource type</param>
    /// <param name="amount">Amount to set</param>
    public void SetResource(ResourceMeter.Resource type, uint amount, string meterFormatKey = "") {
        ResourceMeter target = GetResourceMeter(type);
        // An empty key keeps the meter's current format, so a minus format set earlier stays until
        // a non-empty key replaces it.
        if (!string.IsNullOrEmpty(meterFormatKey)) {
            target.InterpolatingMeterFormatKey = meterFormatKey;
        }
        target.SetResourcesWithoutTween = amount;
    }

    /// <summary>
    /// SetResource: Specialized if the resource amount is negative with keys
    /// </summary>
    /// <param name="type"></param>
    /// <param name="amount"></param>
    public void SetResource(ResourceMeter.Resource type, int amount) {
        string format = string.Empty;

        // A negative amount is shown as its magnitude under the minus format key. For example,
        // -250 displays 250 with "GENERIC_MINUS_FORMAT". Other amounts use the key captured in
        // OnEnable.
        if (amount < 0) {
            format = "GENERIC_MINUS_FORMAT";
            amount = Mathf.Abs(amount);
        }
        else {
            format = m_DefaultMeterFormat;
        }

        SetResource(type, (uint)amount, format);
    }

    /// <summary>
    /// Tweens a resource meter from what it was previously set to, to the desired amount
    /// </summary>
    /// <param name="type">Resource type</param>
    /// <param name="to">What to tween TO</param>
    public void TweenResource(ResourceMeter.Resource type, uint to) {
        ResourceMeter target = GetResourceMeter(type);
        target.Resources = to;
    }

    public void TweenResourceFrom(ResourceMeter.Resource type, uint from, uint to) {
        ResourceMeter target = GetResourceMeter(type);
        // Sets the starting value without a tween, so the tween runs from "from" to "to".
        target.SetResourcesWithoutTween = from;
        target.Resources = to;
    }

    /// <summary>
    /// Only meters whose value differs from the target are reassigned, so a meter already at its
    /// target is left alone. Negative gold or stone becomes 0 before the cast to uint.
    /// </summary>
    public void TweenToTargets() {
        if (GoldMeter.Resources != m_tweenTarget.gold) {
            GoldMeter.Resources = (uint)(m_tweenTarget.gold < 0 ? 0 : m_tweenTarget.gold);
        }
        if (StoneMeter.Resources != m_tweenTarget.stone) {
            StoneMeter.Resources = (uint)(m_tweenTarget.stone < 0 ? 0 : m_tweenTarget.stone);
        }
        if (PointsMeter.Resources != m_tweenTarget.points) {
            PointsMeter.Resources = m_tweenTarget.points;
        }
        if (GemsMeter.Resources != m_tweenTarget.gems) {
            GemsMeter.Resources = m_tweenTarget.gems;
        }
    }

    /// <summary>
    /// Shows a resource grid and its resources
    /// </summary>
    public void ShowResources() {
        if (Divider != null) {
            Divider.SetActive(true);
        }
        foreach (ResourceMeter display in m_visibleResourceDisplays) {
            display.transform.parent.gameObject.SetActive(true);
            display.gameObject.SetActive(true);
        }

        // The grid is centered for the visible count, then repositionNow makes the UIGrid lay out
        // again.
        DkUtil.CenterGridHorizontally(this, m_visibleResourceDisplays.Count);
        repositionNow = true;
    }

    /// <summary>
    /// Hides a resource grid and its resources
    /// </summary>
    public void HideResources() {
        if (Divider != null) {
            Divider.SetActive(false);
        }
        // Hides every meter in Meters, not just the visible list.
        foreach (ResourceMeter display in Meters) {
            display.transform.parent.gameObject.SetActive(false);
            display.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Set the visiblity of the resources in the grid
    /// </summary>
    public void SetVisibleResources(CombatSummary summary) {
        // Must run before ShowResources or PlayReveal, which show only this list. Gold and stone
        // are always listed. PvP adds points and gems, and a scheduled defense raid adds only
        // gems.
        m_visibleResourceDisplays.Clear();
        m_visibleResourceDisplays.Add(GoldMeter);
        m_visibleResourceDisplays.Add(StoneMeter);
        if (GameManager.CombatType == CombatType.CT_PVP) {
            m_visibleResourceDisplays.Add(PointsMeter);
            m_visibleResourceDisplays.Add(GemsMeter);
        }
        else if (GameManager.DefenseRaid != null && GameManager.DefenseRaid.IsScheduleRaid) {
            m_visibleResourceDisplays.Add(GemsMeter);
        }
    }

    /// <summary>
    /// Jumps to the tween targets without animating, so the full-label rules in SetResources apply.
    /// </summary>
    public void SkipResourceTween() {
        SetResources(m_tweenTarget);
    }

    private ResourceMeter GetResourceMeter(ResourceMeter.Resource type) {
        switch (type) {
            case ResourceMeter.Resource.Gold:
                return GoldMeter;
            case ResourceMeter.Resource.Stone:
                return StoneMeter;
            case ResourceMeter.Resource.Gems:
                return GemsMeter;
            // Battle maps to the points meter. Any unlisted type falls back to gold.
            case ResourceMeter.Resource.Battle:
                return PointsMeter;
            default:
                return GoldMeter;
        }
    }

    /// <summary>
    /// Returns uint representing the amount of a resource
    /// </summary>
    /// <param name="type">Resource Type</param>
    /// <returns></returns>
    public uint GetResource(ResourceMeter.Resource type) {
        ResourceMeter target = GetResourceMeter(type);
        return target.Resources;
    }

    /// <summary>
    /// Set the resources of all of the meters at once
    /// </summary>
    public void SetResources(CombatSummary.ResourceBonus bonus) {
        // A null bonus leaves every meter unchanged.
        if (bonus == null) {
            return;
        }
        // When the player's gold, or the bonus, reaches MaxGold outside tutorials, the full label
        // replaces the number and the meter value is not set.
        if (GoldFullLabel != null && GameManager.CurrentPlayer != null && (GameManager.CurrentPlayer.gold >= GameManager.CurrentPlayer.MaxGold || bonus.gold >= GameManager.CurrentPlayer.MaxGold) && GameManager.CombatType != CombatType.CombatTypeTutorialCombat && !DkUtil.InMainTutorial) {
            GoldFullLabel.gameObject.SetActive(true);
            GoldMeter.ValueLabel.gameObject.SetActive(false);
        }
        else {
            SetResource(ResourceMeter.Resource.Gold, bonus.gold, string.Empty);
        }
        // Same cap rule as gold, using MaxStone.
        if (StoneFullLabel != null && GameManager.CurrentPlayer != null && ((GameManager.CurrentPlayer.stone >= GameManager.CurrentPlayer.MaxStone || bonus.stone >= GameManager.CurrentPlayer.MaxStone) && GameManager.CombatType != CombatType.CombatTypeTutorialCombat && !DkUtil.InMainTutorial)) {
            StoneFullLabel.gameObject.SetActive(true);
            StoneMeter.ValueLabel.gameObject.SetActive(false);
        }
        else {
            SetResource(ResourceMeter.Resource.Stone, bonus.stone, string.Empty);
        }
        SetResource(ResourceMeter.Resource.Battle, bonus.points, string.Empty);
        SetResource(ResourceMeter.Resource.Gems, bonus.gems, string.Empty);
    }

    /// <summary>
    /// Sets the tween targets (prevents direct access to meters)
    /// </summary>
    /// <param name="target"></param>
    public void SetTweenTargets(CombatSummary.ResourceBonus target) {
        // Copies the fields, so later changes to the caller's object do not move the targets.
        m_tweenTarget.gold = target.gold;
        m_tweenTarget.stone = target.stone;
        m_tweenTarget.points = target.points;
        m_tweenTarget.gems = target.gems;
    }

    /// <summary>
    /// SetMeterForNegativeValues: If a resource total value is negative, call this method
    /// </summary>
    /// <param name="type">Resource type</param>
    public void SetMeterForNegativeValues(ResourceMeter.Resource type) {
        ResourceMeter target = GetResourceMeter(type);

        // With no meter for the type, the call does nothing.
        if (target != null) {
            target.InterpolatingMeterFormatKey = "GENERIC_MINUS_FORMAT";
        }
    }

    public void SetMetersForUnearnedValues(CombatSummary.ResourceBonus meterValues) {
        // Only positive amounts are recolored. Meters with zero keep whatever color they had.
        if(meterValues.gold > 0) {
            GoldMeter.TextColorOnStatic = UnearnedResourceColor;
        }
        if (meterValues.stone > 0) {
            StoneMeter.TextColorOnStatic = UnearnedResourceColor;
        }
        if(meterValues.points > 0) {
            PointsMeter.TextColorOnStatic = UnearnedResourceColor;
        }
        if(meterValues.gems > 0) {
            GemsMeter.TextColorOnStatic = UnearnedResourceColor;
        }
        SetResources(meterValues);
    }
}
