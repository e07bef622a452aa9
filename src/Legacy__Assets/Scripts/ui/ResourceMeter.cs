/*
 * Drives a UI meter showing one resource value, with an optional maximum label, a slider and an
 * add-resources button. The value and cap come from the current player, the PvP opponent or the
 * guild, and are pulled directly or pushed by subscribed change events. Value changes flow through
 * SetResources, which updates the button, label and slider. When interpolation is on, coroutines
 * count the label and ease the slider toward the new value. Cap changes that arrive while the
 * label is still counting are deferred until counting ends. Animation and interpolation stay off
 * until the end of the first frame after each enable, so the values pulled on start or enable are
 * shown without animating.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using dkprotocol;
using System;

public class ResourceMeter : MonoBehaviour
{
    /// <summary>
    /// Picks which value the meter shows; PullResources and RegisterForUpdates switch on it, and
    /// the meaning of each depends on ResourceSource.
    /// </summary>
    public enum Resource { None, Gems, ELORating, Mana, Gold, Stone, Battle, PowerRating, TrophyGain, Dreadstones };
    public enum Source { Player, EnemyPlayer, Guild, None };

    public Resource ResourceType;
    public Source ResourceSource;
    
    public UILabel ValueLabel;
    public UILabel MaxValueLabel;
    
    public UISlider Slider;
    public UISprite Icon;
    public Transform AddResourceButton;
    public UITweenGroup IncreasedTweenGroup;
    public UITweenGroup DecreasedTweenGroup;
    public UITweenGroup CounterCompletedTweenGroup;
    public Color TextColorOnAnimate;
    public Color TextColorOnStatic;
    public TweenScale TextTweenOnAnimate;

    /// <summary>
    /// Units per second used by both interpolation coroutines to derive a duration, which is then
    /// clamped between the min and max durations below.
    /// </summary>
    public float sliderRate = 800;
    public float minInterpolateDuration = 0.25f;
    public float maxInterpolateDuration = 0.5f;

    /// <summary>
    /// String table keys; the meter format takes value and maximum, the other takes the value
    /// alone. OnEnable restores them if set to empty.
    /// </summary>
    public string MeterFormatKey = "GENERIC_METER_FORMAT";
    public string InterpolatingMeterFormatKey = "GENERIC_NUMBER_FORMAT";

    private const float ANIMATION_FINISH_SCALE_AND_COLOR_DOWN_DELAY = 0.4f;

    /// <summary>
    /// Starts at uint.MaxValue so the first assignment always differs and reaches SetResources;
    /// UpdateLabel shows 0 while it is still unset.
    /// </summary>
    private uint m_resources = uint.MaxValue;
    public uint Resources
    {
        get
        {
            return m_resources;
        }
        // Assigning an unchanged value does nothing, so no tween or label refresh happens for
        // repeats.
        set
        {
            if (m_resources != value)
            {
                SetResources(value);
            }
        }
    }

    private uint m_maxResources = uint.MaxValue;
    public uint MaxResources
    {
        get
        {
            return m_maxResources;
        }
        // Compares against the stored cap, which stays at its old value while a deferred update
        // waits in WaitForAnimation.
        set
        {
            if (m_maxResources != value)
            {
                SetMaxResources(value);
            }
        }
    }

    private uint m_baseValue = 0;
    public uint BaseValue
    {
        get
        {
            return m_baseValue;
        }
        set
        {
            if (m_baseValue != value)
            {
                SetBaseValue(value);
            }
        }
    }

    /// <summary>
    /// A cap of 0 means no maximum and gives 0. Otherwise the value is measured from BaseValue:
    /// base 1000, value 1500, max 2000 gives (1500-1000)/(2000-1000) = 0.5.
    /// </summary>
    public float NormalizedValue { get { return MaxResources == 0 ? 0.0f : (((float)Resources - BaseValue) / (MaxResources - BaseValue)); } }
    /// <summary>
    /// True while the label count is still catching up with Resources; SetMaxResources uses it to
    /// decide whether to defer.
    /// </summary>
    public bool Animating { get { return gameObject.activeInHierarchy && enabled && (Animate || Interpolate) && Resources != m_interpolatedResources; } }
    /// <summary>
    /// Jumps the value and the displayed count together and resets the label look, bypassing the
    /// button, slider, tweens and tutorial reduction applied by SetResources.
    /// </summary>
    public uint SetResourcesWithoutTween 
    {
        set
        {
            m_resources = value;
            m_interpolatedResources = value;

            SetLabel(value);
            SetLabelToStaticValues();
        }
    }

    protected virtual void Awake()
    {
    }

    /// <summary>
    /// Start runs before the end-of-frame step in EnableAnimationDeferred, so this first pull fills
    /// the meter without tweens or interpolation.
    /// </summary>
    protected virtual void Start()
    {
        GameManager.PlayerDataSet += OnPlayerDataSet;
        RegisterForUpdates(true);
        PullResources();
    }

    protected virtual void OnEnable()
    {
        if (MeterFormatKey == string.Empty)
        {
            MeterFormatKey = "GENERIC_METER_FORMAT";
        }

        if (InterpolatingMeterFormatKey == string.Empty)
        {
            InterpolatingMeterFormatKey = "GENERIC_NUMBER_FORMAT";
        }

        // Started by name, so StopAllCoroutines in OnDisable is what stops it; every enable turns
        // animation off again for one frame.
        StartCoroutine("EnableAnimationDeferred");
        PullResources();
        UpdateLabel();
    }

    protected virtual void OnDisable()
    {
        StopAllCoroutines();
    }

    protected virtual void OnDestroy()
    {
        GameManager.PlayerDataSet -= OnPlayerDataSet;
        RegisterForUpdates(false);
    }

    private void OnPlayerDataSet()
    {
        // Removing before adding keeps the handler from being attached twice to the same source
        // when player data is set again.
        RegisterForUpdates(false);
        RegisterForUpdates(true);
        PullResources();
    }

    /// <summary>
    /// Entry point for every value change, whether pushed by a subscribed event or assigned by
    /// PullResources.
    /// </summary>
    protected void SetResources(uint resources)
    {
        // During the main tutorial, player meters, and any meter while a defense raid exists, show
        // the value minus the tutorial's reduction for this resource type.
        if (DkUtil.InMainTutorial)
        {
            if ((ResourceSource == Source.Player) || (GameManager.DefenseRaid != null))
            {
                resources -= TutorialController.GetResourceTutorialReduction(ResourceType);
            }
        }
        // Compared before storing so the increase or decrease tween below matches the direction of
        // the change.
        bool increase = resources > m_resources;
        m_resources = resources;

        if (AddResourceButton != null)
        {
            AddResourceButton.gameObject.SetActive(CanAddResources());
        }

        OnResourcesChanged();

        if (Animate)
        {
            UITweenGroup tween = increase ? IncreasedTweenGroup : DecreasedTweenGroup;
            if (tween != null)
            {
                tween.Play();
            }
        }

        if (Slider != null)
        {
            SetSliderValue(NormalizedValue);
        }
    }

    /// <summary>
    /// If the label is still counting, the new cap waits in WaitForAnimation; otherwise it updates
    /// the max label, slider and add button at once.
    /// </summary>
    protected void SetMaxResources(uint maxResources)
    {
        if (Animating)
        {
            StartCoroutine(WaitForAnimation(maxResources));
        }
        else
        {
            m_maxResources = maxResources;

            OnMaxResourcesChanged();

            if (Slider != null)
            {
                SetSliderValue(NormalizedValue);
            }

            if (AddResourceButton != null)
            {
               AddResourceButton.gameObject.SetActive(CanAddResources());
            }
        }
    }
    /// <summary>
    /// Extra delay after counting ends before a deferred cap is applied.
    /// </summary>
    private float c_ANIMATION_COOLDOWN = 1f;
    /// <summary>
    /// Polls every frame until Animating is false, waits the cooldown, then retries
    /// SetMaxResources, which defers again if a new count has started. StopAllCoroutines in
    /// OnDisable cancels this wait.
    /// </summary>
    protected IEnumerator WaitForAnimation(uint maxResources)
    {
        while(Animating)
        {
            yield return null;
        }

        yield return new WaitForSeconds(c_ANIMATION_COOLDOWN);
        SetMaxResources(maxResources);
    }

    protected void SetBaseValue(uint baseValue)
    {
        m_baseValue = baseValue;

        if (Slider != null)
        {
            SetSliderValue(NormalizedValue);
        }
    }
    
    /// <summary>
    /// Gems open the store; gold and stone open the resource shop and other non-None types open the
    /// general shop, both only in build mode. Gold and stone log a store visit even outside build
    /// mode.
    /// </summary>
    protected virtual void OnAddResourcesClicked()
    {
        if (ResourceType == Resource.Gems)
        {
            MTXManager.OpenMTXStore();

            TelemetryManager.LogStoreVisit(ResourceType.ToString() + "Icon", "Gems");
        }
        else if (ResourceType == Resource.Gold || ResourceType == Resource.Stone)
        {
            // the base resource shops are only allowed in the build state
            if (DkUtil.IsCurrentGameState<BuildModeState>())
            {
                BuildUIController.OpenResourceShopClicked();
            }

            TelemetryManager.LogStoreVisit(ResourceType.ToString() + "Icon", "Resources");
        }
        else if (ResourceType != Resource.None)
        {
            if (DkUtil.IsCurrentGameState<BuildModeState>())
            {
                BuildUIController.OpenShopClicked();
            }
        }
    }

    /// <summary>
    /// Anchors the resource help dialog to the slider's first child sprite, or, with no slider, to
    /// the widget found by GetWidgetToAttach; nothing is shown if neither exists or no help
    /// controller instance exists.
    /// </summary>
    protected virtual void OnResourceSliderClick()
    {
        UIWidget attachToWidget = null;

        if (Slider != null)
        {
            attachToWidget = Slider.GetComponentInChildren<UISprite>();
        }
        else
        {
            attachToWidget = GetWidgetToAttach();
        }

        if (attachToWidget != null && MonoSingleton<HelpDialogController>.Instance != null)
        {
            Vector2 offset = new Vector2(0.25f, 0.0f);
            HelpDialogController.ShowResourceHelpDialog(ResourceType, attachToWidget, offset);
        }
    }

    /// <summary>
    /// Chooses the child BoxCollider with the largest world x scale and returns the UISprite on the
    /// same object, which may be null.
    /// </summary>
    private UIWidget GetWidgetToAttach()
    {
        BoxCollider[] colliders = gameObject.GetComponentsInChildren<BoxCollider>();
        BoxCollider outerBoxCollider = null;
        foreach (BoxCollider coll in colliders)
        {
            if (outerBoxCollider == null || outerBoxCollider.transform.lossyScale.x < coll.transform.lossyScale.x)
            {
                outerBoxCollider = coll;
            }
        }

        if (outerBoxCollider != null)
        {
            return outerBoxCollider.GetComponent<UISprite>();
        }
        return null;
    }

    /// <summary>
    /// Uses the named coroutine so StopCoroutine by name can cancel a running slide before a new
    /// one starts; when inactive or not interpolating it sets the value directly.
    /// </summary>
    private void SetSliderValue(float val)
    {
        if (gameObject.activeInHierarchy && Interpolate)
        {
            StopCoroutine("InterpolateSliderValue");
            StartCoroutine("InterpolateSliderValue", val);
        }
        else
        {
            Slider.sliderValue = val;
        }
    }

    private IEnumerator InterpolateSliderValue(float to)
    {
        float from = Slider.sliderValue;

        // Duration scales with how many units the move covers: max 4000 moving from 0.2 to 0.5
        // spans 1200 units, 1200/800 = 1.5 s, clamped to 0.5 s.
        float duration = (((float)MaxResources) * Mathf.Abs(from - to)) / sliderRate;
        duration = Mathf.Clamp(duration, minInterpolateDuration, maxInterpolateDuration);

        float timeLeft = duration;
        while (timeLeft > 0.0f)
        {
            // SmoothStep eases in and out; the last line snaps to the exact target once the time
            // runs out.
            Slider.sliderValue = Mathf.SmoothStep(from, to, 1.0f - timeLeft / duration);

            yield return null;

            timeLeft -= Time.deltaTime;
        }

        Slider.sliderValue = to;
    }

    protected virtual bool Animate { get; set; }
    protected virtual bool Interpolate { get; set; }

    /// <summary>
    /// Clears both flags now and sets them after the frame has finished rendering, which is when
    /// deferred enabling takes effect.
    /// </summary>
    private IEnumerator EnableAnimationDeferred()
    {
        Animate = false;
        Interpolate = false;
        yield return new WaitForEndOfFrame();
        Interpolate = true;
        Animate =  true;
    }

    protected virtual void OnResourcesChanged()
    {
        if (ValueLabel != null)
        {
            // When interpolating, the label takes its animated look and a fresh count restarts
            // from the currently displayed number; otherwise the new value is written straight
            // away.
            if (gameObject.activeInHierarchy && Interpolate)
            {
                SetLabelToAnimateValues();
                StopCoroutine("InterpolateLabelValue");
                StartCoroutine("InterpolateLabelValue");
            }
            else
            {
                UpdateLabel();
            }
        }
    }
    
    protected virtual void UpdateLabel()
    {
        SetLabel(Resources == uint.MaxValue ? 0 : Resources);
    }

    private void SetLabel(uint amount)
    {
        if (ValueLabel == null)
        {
            return;
        }

        // When the same label is assigned to both fields it shows value and maximum together
        // through MeterFormatKey.
        if (ValueLabel == MaxValueLabel)
        {
            ValueLabel.text = StringTables.Ui[MeterFormatKey, amount, MaxResources];
        }
        else
        {
            ValueLabel.text = FormatValueString(amount);
        }
    }

    /// <summary>
    /// Counts the displayed number from the last shown value to the stored one. 100 to 500 gives
    /// 400/800 = 0.5 s; 100 to 200 gives 0.125 s, clamped up to 0.25 s.
    /// </summary>
    protected IEnumerator InterpolateLabelValue()
    {
        uint from = m_interpolatedResources;
        uint to = m_resources;
        float duration = Mathf.Abs((float)from - to) / sliderRate;
        duration = Mathf.Clamp(duration, minInterpolateDuration, maxInterpolateDuration);

        float timeLeft = duration;
        while (timeLeft > 0.0f)
        {
            // Clamped at zero before the uint cast; m_interpolatedResources is what Animating
            // compares against Resources.
            m_interpolatedResources = (uint)Mathf.Max(0.0f, Mathf.SmoothStep(from, to, 1.0f - timeLeft / duration));
            SetLabel(m_interpolatedResources);

            yield return null;

            timeLeft -= Time.deltaTime;

            // The check runs after the time is reduced and the loop then ends, so
            // OnInterpolateFinished fires once, just before the final value is set.
            if (timeLeft <= 0.0f) // only triggered once
            {
                OnInterpolateFinished();
            }
        }

        m_interpolatedResources = to;
        SetLabel(to);
    }

    protected virtual string FormatValueString(uint value)
    {
        return StringTables.Ui[InterpolatingMeterFormatKey, value];
    }

    /// <summary>
    /// With a combined label both numbers are rewritten; otherwise only the separate max label is,
    /// using its own format key.
    /// </summary>
    protected virtual void OnMaxResourcesChanged()
    {
        if (ValueLabel == MaxValueLabel && ValueLabel != null)
        {
            ValueLabel.text = StringTables.Ui[MeterFormatKey, Resources, MaxResources];
        }
        else if (MaxValueLabel != null)
        {
            MaxValueLabel.text = StringTables.Ui["RESOURCE_METER_MAX_VALUE", m_maxResources];
        }
    }

    /// <summary>
    /// Outside build mode only gems and mana may show the button, and it never shows in PvE
    /// defense. Otherwise it shows when there is no cap (0) or the value is below it.
    /// </summary>
    protected virtual bool CanAddResources()
    {
        if (ResourceType != Resource.Gems && ResourceType != Resource.Mana)
        {
            // these buttons only work in build mode
            if (!DkUtil.IsCurrentGameState<BuildModeState>())
            {
                return false;
            }
        }

        if (GameManager.CombatType == CombatType.CT_PVE_DEFENSE)
        {
            return false;
        }

        return MaxResources == 0 || Resources < MaxResources;
    }

    /// <summary>
    /// Schedules the return to the static look 0.4 s later and plays the completion tween when
    /// animation is on.
    /// </summary>
    protected virtual void OnInterpolateFinished()
    {
        // The bulk of the interpolation animation will have occured when this function is called.
        // We need to scale down and revert back to the previous color midway through the portion remaining.
        Invoke("SetLabelToStaticValues", ANIMATION_FINISH_SCALE_AND_COLOR_DOWN_DELAY);

        if (Animate && CounterCompletedTweenGroup != null)
        {
            CounterCompletedTweenGroup.Play();
        }
    }

    /// <summary>
    /// Adds or removes SetResources and SetMaxResources on the change events matching
    /// ResourceSource and ResourceType. It returns without changes when the needed player is null
    /// or, for guild meters, when there is no guild data.
    /// </summary>
    protected virtual void RegisterForUpdates(bool register)
    {
        if (ResourceSource == Source.Player)
        {
            if (GameManager.CurrentPlayer == null)
            {
                return;
            }

            switch (ResourceType)
            {
                case Resource.None:
                    {
                        break;
                    }
                case Resource.Gems:
                    {
                        if (register)
                        {
                            GameManager.CurrentPlayer.GemsChanged += SetResources;
                        }
                        else
                        {
                            GameManager.CurrentPlayer.GemsChanged -= SetResources;
                        }

                        break;
                    }
                case Resource.ELORating:
                    {
                        if (register)
                        {
                            GameManager.CurrentPlayer.ELORatingChanged += SetResources;
                        }
                        else
                        {
                            GameManager.CurrentPlayer.ELORatingChanged -= SetResources;
                        }

                        break;
                    }
                case Resource.Mana:
                    {
                        if (register)
                        {
                            GameManager.CurrentPlayer.ManaChanged += SetResources;
                            GameManager.CurrentPlayer.MaxManaChanged += SetMaxResources;
                        }
                        else
                        {
                            GameManager.CurrentPlayer.ManaChanged -= SetResources;
                            GameManager.CurrentPlayer.MaxManaChanged -= SetMaxResources;
                        }

                        break;
                    }
                case Resource.Gold:
                    {
                        if (register)
                        {
                            GameManager.CurrentPlayer.GoldChanged += SetResources;
                            GameManager.CurrentPlayer.MaxGoldChanged += SetMaxResources;
                        }
                        else
                        {
                            GameManager.CurrentPlayer.GoldChanged -= SetResources;
                            GameManager.CurrentPlayer.MaxGoldChanged -= SetMaxResources;
                        }

                        break;
                    }
                case Resource.Battle:
                    {
                        if (register)
                        {
                            GameManager.CurrentPlayer.CombatPointsDeductableChanged += SetResources;
                        }
                        else
                        {
                            GameManager.CurrentPlayer.CombatPointsDeductableChanged -= SetResources;
                        }

                        break;
                    }
                case Resource.Stone:
                    {
                        if (register)
                        {
                            GameManager.CurrentPlayer.StoneChanged += SetResources;
                            GameManager.CurrentPlayer.MaxStoneChanged += SetMaxResources;
                        }
                        else
                        {
                            GameManager.CurrentPlayer.StoneChanged -= SetResources;
                            GameManager.CurrentPlayer.MaxStoneChanged -= SetMaxResources;
                        }

                        break;
                    }
                case Resource.PowerRating:
                    {
                        if (register)
                        {
                            GameManager.CurrentPlayer.PowerRatingUpdated += SetResources;
                        }
                        else
                        {
                            GameManager.CurrentPlayer.PowerRatingUpdated -= SetResources;
                        }

                        break;
                    }
                case Resource.Dreadstones:
                    {
                        if (register)
                        {
                            GameManager.CurrentPlayer.DreadstonesChanged += SetResources;
                        }
                        else
                        {
                            GameManager.CurrentPlayer.DreadstonesChanged -= SetResources;
                        }

                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        else if (ResourceSource == Source.EnemyPlayer)
        {
            if (GameManager.PvpPlayer == null)
            {
                return;
            }

            switch (ResourceType)
            {
                case Resource.None:
                case Resource.Gems:
                case Resource.Mana:
                case Resource.Dreadstones:
                    {
                        break;
                    }
                case Resource.ELORating:
                    {
                        if (register)
                        {
                            GameManager.PvpPlayer.ELORatingChanged += SetResources;
                        }
                        else
                        {
                            GameManager.PvpPlayer.ELORatingChanged -= SetResources;
                        }

                        break;
                    }
                case Resource.Gold:
                    {
                        if (register)
                        {
                            GameManager.PvpPlayer.GoldChanged += SetResources;
                        }
                        else
                        {
                            GameManager.PvpPlayer.GoldChanged -= SetResources;
                        }

                        break;
                    }
                case Resource.Stone:
                    {
                        if (register)
                        {
                            GameManager.PvpPlayer.StoneChanged += SetResources;
                        }
                        else
                        {
                            GameManager.PvpPlayer.StoneChanged -= SetResources;
                        }

                        break;
                    }
                case Resource.Battle:
                    {
                        if (register)
                        {
                            GameManager.PvpPlayer.CombatPointsDeductableChanged += SetResources;
                        }
                        else
                        {
                            GameManager.PvpPlayer.CombatPointsDeductableChanged -= SetResources;
                        }

                        break;
                    }
            }
        }
        else if (ResourceSource == Source.Guild)
        {
            // Guild meters track donated gold and use perk unlocks as the signal for a new cap,
            // both through static GuildWindow events.
            if (GameManager.GuildData != null)
            {
                if (ResourceType == Resource.Gold)
                {
                    if (register)
                    {
                        GuildWindow.GuildGoldDonatedChanged += SetResources;
                        GuildWindow.GuildPerksUnlockedChanged += SetMaxResources;
                    }
                    else
                    {
                        GuildWindow.GuildGoldDonatedChanged -= SetResources;
                        GuildWindow.GuildPerksUnlockedChanged -= SetMaxResources;
                    }
                }
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// Reads the current values directly from the chosen source. The value is assigned before the
    /// cap, so the slider is set once with the old cap and again when the cap changes.
    /// </summary>
    protected virtual void PullResources()
    {
        if (ResourceSource == Source.Player)
        {
            if (GameManager.CurrentPlayer == null)
            {
                return;
            }

            switch (ResourceType)
            {
                case Resource.None:
                    {
                        Resources = MaxResources = 0;
                        break;
                    }
                case Resource.Gems:
                    {
                        Resources = GameManager.CurrentPlayer.gems;
                        MaxResources = 0;
                        break;
                    }
                case Resource.ELORating:
                    {
                        Resources = GameManager.CurrentPlayer.elo_rating;
                        MaxResources = 0;
                        break;
                    }
                case Resource.Mana:
                    {
                        Resources = GameManager.CurrentPlayer.mana;
                        MaxResources = GameManager.CurrentPlayer.MaxMana;
                        break;
                    }
                case Resource.Gold:
                    {
                        Resources = GameManager.CurrentPlayer.Gold;
                        MaxResources = GameManager.CurrentPlayer.MaxGold;
                        break;
                    }
                case Resource.Stone:
                    {
                        Resources = GameManager.CurrentPlayer.Stone;
                        MaxResources = GameManager.CurrentPlayer.MaxStone;
                        break;
                    }
                case Resource.Battle:
                    {
                        Resources = GameManager.CurrentPlayer.CombatPoints;
                        MaxResources = 0;
                        break;
                    }
                case Resource.PowerRating:
                    {
                        // Power rating is shown within the current level: base is the experience
                        // required for this level and the cap is the amount required for the next.
                        uint currentLevel = GameManager.CurrentPlayer.Level;
                        BaseValue = GameManager.CoreData.GetRequiredExperience(currentLevel);
                        Resources = GameManager.CurrentPlayer.power_rating;
                        MaxResources = GameManager.CoreData.GetRequiredExperience(currentLevel + 1);
                        break;
                    }
                case Resource.Dreadstones:
                    {
                        Resources = GameManager.CurrentPlayer.Dreadstones;
                        MaxResources = 0;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        else if (ResourceSource == Source.EnemyPlayer)
        {
            if (GameManager.PvpPlayer == null ||
                GameManager.CombatManager == null)
            {
                return;
            }

            // Hide this resource meter during online dungeon crawls
            if (GameManager.CombatType == CombatType.CT_TRIAL)
            {
                gameObject.SetActive(false);
                return;
            }

            switch (ResourceType)
            {
                case Resource.None: 
                case Resource.Gems: 
                case Resource.Mana: 
                case Resource.Dreadstones: 
                {
                    Resources = MaxResources = 0;
                    break;
                }
                case Resource.ELORating:
                {
                    Resources = GameManager.PvpPlayer.elo_rating;
                    MaxResources = 0;
                    break;
                }
                case Resource.Gold:
                {
                     // Shows loot still collectable from the opponent; computed as a long so
                     // collecting more than the maximum gives 0 instead of wrapping: 5000 max with
                     // 6000 collected gives 0.
                     uint goldRemaining = (uint)System.Math.Max(0L, (
                                                 (long)GameManager.PvpPlayer.MaxGold - 
                                                 GameManager.CombatManager.GetCollectedResource(DungeonCubeResourceType.DCRT_GOLD)));

                    Resources = goldRemaining;
                    MaxResources = GameManager.PvpPlayer.MaxGold;
                    break;
                }
                case Resource.Stone:
                {
                    uint stoneRemaining = (uint)System.Math.Max(0L, (
                                                 (long)GameManager.PvpPlayer.MaxStone -
                                                 GameManager.CombatManager.GetCollectedResource(DungeonCubeResourceType.DCRT_STONE)));

                    Resources = stoneRemaining;
                    MaxResources = GameManager.PvpPlayer.MaxStone;
                    break;
                }
                case Resource.Battle:
                {
                    Resources = (uint)System.Math.Max(0L, (long)GameManager.PvpPlayer.combat_points_deductable - GameManager.CombatManager.GetCollectedCombatPoints());
                    MaxResources = 0;
                    break;
                }
                case Resource.TrophyGain:
                {
                    // Stars from total damage percent and whether the heart is destroyed, divided
                    // by 3 into a fraction of the full result.
                    float currentStars =  DkUtil.CalculateStars((uint)GameManager.CombatManager.GetDamagePercent(CombatManager.CalculateDamagePercentMode.TOTAL), GameManager.CombatManager.DestroyedHeart()) / 3.0f;
                    // Shows the trophies still to be won: 2 stars with a gain of 30 leaves about a
                    // third of 30, roughly 10.
                    Resources = System.Math.Max(0, (uint)((1.0f - currentStars) * GameManager.PvpTrophyGain));
                    MaxResources = GameManager.PvpTrophyGain;
                    
                    break;
                }
            }
        }
        else if (ResourceSource == Source.Guild)
        {
            if (GameManager.GuildData != null)
            {
                if (ResourceType == Resource.Gold)
                {
                    Resources = GameManager.GuildData.goldDonated;
                    // The cap is the cumulative gold required to unlock the next guild perk level.
                    MaxResources = GameManager.CoreData.GuildPerks.GetCumulativeGoldToUnlockNext(GameManager.CoreData.GuildPerks.GuildPerksLevel);
                }
            }
            else
            {
                return;
            }
        }

        // Matching the displayed count to the pulled value makes Animating false, so a pending cap
        // update is not deferred and the next count starts from this value. Sources that return
        // early above skip this step.
        m_interpolatedResources = m_resources;
    }
    //Sets color and scale back to original values from their max scale / colors
    protected void SetLabelToStaticValues()
    {
        // Clearing the flag lets the next SetLabelToAnimateValues play the scale-up tween again.
        m_textIsAnimating = false;
        if(TextColorOnAnimate != TextColorOnStatic)
        {
            ValueLabel.color = TextColorOnStatic;
        }
        if(TextTweenOnAnimate != null)
        {
            TextTweenOnAnimate.Reset();
            TextTweenOnAnimate.Play(false);
        }
    }

    //Sets label to animate values: larger scale and a different color
    protected void SetLabelToAnimateValues()
    {
        if (TextColorOnAnimate != TextColorOnStatic)
        {
            ValueLabel.color = TextColorOnAnimate;
        }
        // The flag keeps repeated value changes during one count from restarting the scale-up
        // tween.
        if(TextTweenOnAnimate != null && !m_textIsAnimating)
        {
            m_textIsAnimating = true;
            TextTweenOnAnimate.Reset();
            TextTweenOnAnimate.Play(true);
        }
    }

    /// <summary>
    /// Number currently shown by the label during counting; it stays equal to m_resources when no
    /// count is running.
    /// </summary>
    private uint m_interpolatedResources = 0;
    private bool m_textIsAnimating = false;
}
