/*
 * A Unity UI slot for combat that shows one deployable army entry (common creature, immortal or
 * guild banner) with its count, tier and state tints, and turns presses into deploy, control or
 * revive actions. SetArmyCreature sets the slot up. OnPress selects it and fires OnPressed, and
 * Deploy fires OnDeploy; for non-common minions, Deploy also switches the slot to Control and
 * starts the flashing control icon. Assigning ControlledCreature subscribes to the creature
 * manager's died, revived and spawned events, whose handlers move the slot into Revive, hide it,
 * or return it to Control. All visual state goes through SetButtonState and the m_toggleState
 * field that Update polls.
 */
using UnityEngine;
using System.Collections;

public class DeployButton : MonoBehaviour
{
	[System.Serializable]
	public class ReviveTimerDisplay
	{
		public GameObject ParentObject;
		public UISlider TimeSlider;
		public UILabel TimeLabel;
		
		/// <summary>
		/// Turns milliseconds into seconds and a fill ratio. For example, 30000 left of 60000 gives
		/// a 30 s label and a slider value of 0.5. A non-positive remaining time returns early, so
		/// the slider keeps its last value. A zero total makes the ratio a float division by zero
		/// rather than an exception.
		/// </summary>
		public void Update(long remainingMS, long totalMS)
		{
			if ( remainingMS <= 0 )
			{
				return;	
			}
			
			float remainingSec = remainingMS / 1000.0f;
			float totalSec = totalMS / 1000.0f;
			float normalRemaining = remainingSec / totalSec;
			// TimeLabel may be unset; TimeSlider is dereferenced without a check.
			if ( TimeLabel != null )
			{
				TimeLabel.text = DkUtil.FormatShortTimerTextS(remainingSec);	
			}
			TimeSlider.sliderValue = normalRemaining;
		}		
	}
	
	/// <summary>
	/// Visual toggle state. Disabled makes SetSelected a no-op and grays the sprites.
	/// </summary>
	public enum ButtonState
	{
		None,
		Selected,
		Disabled,
	}
	
	public enum DeployButtonType
	{
		Empty = 0,
		Creature,
		Immortal,
		GuildBanner,
	}
	
	/// <summary>
	/// Chooses what OnPress does. Deploy switches to Control after a non-common unit is placed, and
	/// the died and revived handlers switch between Control and Revive.
	/// </summary>
	public enum DeployButtonBehavior
	{
		Deploy = 0,
		Control,
		Revive,
	}
	
	public UILabel GuildCountLabel;
	public UILabel TierLabel;
	public UILabel CountLabel;
    public UISprite CountBackground;
    public UISprite ImmortalIcon;
	public UISprite Icon;
    public UISprite IconForeground;
	public UISprite Background;
	public UISprite BannerBackground;
	public UISprite Border;
	public UISprite CapturedIcon;
	public UISprite ControlIcon;
	public UISprite ReviveIcon;
	public UISprite NoUnitsOverlay;
	public GameObject Button;
	public GameObject PurchaseButton;
	public GameObject SelectedBorder;
	public GameObject BackgroundView;
	public GameObject EmptyView;
	public GameObject CreatureView;
    public GameObject ImmortalView;
	public GuildIcon GuildBannerIcon;
	public UIResourceDisplay ResourceDisplay;
	public UIDragPanelContents DragPanelContents;
	public Collider ButtonCollider;
	public TweenRotation TweenDecremented;
	/// <summary>
	/// Hooks for the owning combat UI: OnPressed on selection presses, OnDeploy when a tile is
	/// chosen, OnCreatureDepleted when a common creature's count reaches zero.
	/// </summary>
	public System.Action<DeployButton> OnPressed;
	public System.Action<DeployButton, IntVector2> OnDeploy;
	public System.Action<DeployButton> OnCreatureDepleted;
	
	public Color NormalBorderTint;		// used when button is not selected
	public Color NormalBgTint;			// used when button is not selected
	public Color SelectedBorderTint;	// used when button is selected
	public Color SelectedBgTint;		// used when button is selected
	public Color GrayscaleBorderTint;
	public Color GrayscaleBgTint;
    public int OrderValue;
    public DeployButtonBehavior State = DeployButtonBehavior.Deploy;
	public ReviveTimerDisplay ReviveTimer = new ReviveTimerDisplay();
	
	/// <summary>
	/// The flash alternates every 0.5 s for a 5 s budget, so the control icon is shown five times.
	/// </summary>
	private const float c_totalFlashTime = 5f;
	private const float c_singleFlashTime = 0.5f;
	
	private uint m_count;
	private string m_creatureType;
	private DeployButtonType m_buttonType;
    private ButtonState m_toggleState = ButtonState.None;
	private Creature m_controlledCreature;
	private MinionType m_minionType;
	/// <summary>
	/// Set only for an active immortal whose ArmyData was supplied; Update reads its daze and
	/// cooldown timers.
	/// </summary>
	private ArmyData.OwnedImmortal m_ownedImmortal;
	/// <summary>
	/// True while FlashControlIcon runs, so that deselecting does not fight the coroutine over
	/// which icon is visible.
	/// </summary>
	private bool m_flashingControlIcon = false;
	private bool m_visible = true;
	
	public uint Count
	{
		get { return m_count; }
	}
	
	public string CreatureType
	{
		get { return m_creatureType; }
	}
	
	public MinionType MinionType
	{
		get { return m_minionType; }
	}
	
	public Creature ControlledCreature
	{
		get { return m_controlledCreature; }
		// Unsubscribes using the old creature before the swap, so replacing one creature with
		// another never leaves the handlers registered twice; a null value ends with no
		// subscription.
		set
		{
			RegisterForCreatureEvents(false);
			m_controlledCreature = value;
			if ( m_controlledCreature != null )
			{
				RegisterForCreatureEvents(true);
			}
		}
	}
	
	public bool TimerEnabled
	{
		get;
		set;		
	}
	
	public bool Selected
	{
		get { return m_toggleState == ButtonState.Selected; }
	}
	
    /// <summary>
    /// Reapplies the tints and grayscale of the stored state each time the object is enabled.
    /// </summary>
    void OnEnable()
    {
        SetButtonState(m_toggleState);
    }
        
	/// <summary>
	/// Only a Disabled button with an owned immortal and TimerEnabled does work here. While the
	/// immortal is dazed, the revive timer is refreshed every frame. Once it is no longer dazed,
	/// the timer is hidden, the state returns to None and the collider is turned off.
	/// </summary>
	void Update()
	{
	    switch ( m_toggleState )
		{
			case ButtonState.Disabled:
			{
				if ( (m_ownedImmortal != null) && (TimerEnabled) )
				{
					if ( m_ownedImmortal.IsDazed )
					{
						ReviveTimer.ParentObject.SetActive(true);
						ReviveTimer.Update(m_ownedImmortal.CooldownTimeLeftMS, m_ownedImmortal.TotalCooldownTimeMS);
				        
						break;
					}
					else
					{
						ReviveTimer.ParentObject.SetActive(false);
						SetButtonState(ButtonState.None);
						// The collider comes back on only when SetButtonState(Selected) sets
						// Pressable to true.
						Pressable = false;
					}
				}
				
				break;
			}
		}
	}
	
	#region Button Methods
	
	//gets called by the world input controller when the button is pressed
	//the button gets a bool flag indicating whether the button was pressed or released
	//I make no guarantees about what happens when this gets called with false first but
	//I hope to not have to care...
	//
	//Invoke any pressed and cords handlers, and mark the button as selected
	public void OnPress(bool pressed)
	{
		// Only the press-down event is handled; releases are ignored.
		if(pressed)
		{
            if (State == DeployButtonBehavior.Deploy)
            {
                // An empty stack can't be selected for deploying.
                if (Count > 0)
                {
                    if (OnPressed != null)
                    {
                        OnPressed(this);
                    }

                    SetSelected(true);
                }
            }
            else if (State == DeployButtonBehavior.Revive)
            {
                //revive button
                uint gemCost = DkUtil.GetReviveImmortalGemCost();
                // Revive presses only show the gem price, colored by whether the player can afford
                // it, and open the purchase button; the revive itself happens in
                // OnPurchaseClicked.
                ResourceDisplay.SetResource(ResourceMeter.Resource.Gems, (int)gemCost);
                ResourceDisplay.SetResourceTextColor(ResourceMeter.Resource.Gems, GameManager.CurrentPlayer.gems < gemCost ? UIResourceDisplay.UnaffordableColor : UIResourceDisplay.AffordableColor);
                
                PurchaseButton.SetActive(true);
            }
            else if (State == DeployButtonBehavior.Control)
            {
                // In Control the press works as a toggle. A selected button deselects, an idle
                // button selects unless its creature is dead, and a disabled button only notifies
                // OnPressed.
                if (m_toggleState == ButtonState.Selected)
                {
                    SetSelected(false);
                }
                else if (m_toggleState == ButtonState.None)
                {
					if ((ControlledCreature != null) && (ControlledCreature.Dead))
					{
						return;
					}
					
                    if (OnPressed != null)
                    {
                        OnPressed(this);
                    }

                    SetSelected(true);
                }
                else
                {
                    if (OnPressed != null)
                    {
                        OnPressed(this);
                    }
                }
            }
        }
	}

	/// <summary>
	/// Ignored when the button is hidden or Disabled. Otherwise it sets the tint state and border,
	/// stops any flashing on selection, makes this the controller's current button (or clears it),
	/// swaps the control icon for immortals and banners, and forwards the state to Button.
	/// </summary>
	public void SetSelected(bool selected)
	{
		if ((!Visible) || (m_toggleState == ButtonState.Disabled))
		{
			return;
		}
		
        SetButtonState(selected ? ButtonState.Selected : ButtonState.None);

        SelectedBorder.gameObject.SetActive(selected);

        if (selected)
        {
			// StopCoroutine with a string stops only coroutines started by that same name, which
			// matches how Deploy and the revive handler start FlashControlIcon.
			StopCoroutine("FlashControlIcon");
			m_flashingControlIcon = false;
        }

        if (GameManager.CombatController != null)
        {
            // Selecting makes this the combat controller's current deploy button; deselecting sets
            // that to null.
            GameManager.CombatController.CurrentDeployButton = selected ? this : null;
        }
		
		if ((m_minionType == MinionType.MT_ACTIVE_IMMORTAL) || (m_minionType == MinionType.MT_CAPTURED_IMMORTAL) || (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER))
		{
			// If it's an immortal, show icon, else restore old icon
			if (State == DeployButtonBehavior.Control)
			{
				if (selected)
				{
					ControlIcon.gameObject.SetActive(true);
					Icon.gameObject.SetActive(false);
					IconForeground.gameObject.SetActive(false);
					BannerBackground.gameObject.SetActive(false);
					CountLabel.gameObject.SetActive(false);
					CountBackground.gameObject.SetActive(false);
				}
				else if (!m_flashingControlIcon)
				{
					ControlIcon.gameObject.SetActive(false);
					Icon.gameObject.SetActive(true);
					
					// The foreground, banner background and count sprites are restored only for
					// the banner holder, the one type that shows them.
					if (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER)
					{
						IconForeground.gameObject.SetActive(true);
						BannerBackground.gameObject.SetActive(true);
						CountLabel.gameObject.SetActive(true);
						CountBackground.gameObject.SetActive(true);
					}
				}
			}
		}

        if (Button)
		{
			// Mirrors the selection to the child button through SendMessage; DontRequireReceiver
			// avoids an error if nothing handles OnPress.
			Button.SendMessage("OnPress", selected, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	#endregion // Button Methods
	
	#region Button Initial State
	
	/// <summary>
	/// Sets the slot up from one army entry, branching on banner, common or immortal for the view,
	/// icon and count. For an active immortal still in cooldown, it starts Disabled.
	/// RefreshIndicators runs last so that per-type sprite visibility matches the new minion type.
	/// </summary>
	public void SetArmyCreature(ArmyData.ArmyCreature creature, MinionType type, ArmyData armyData)
	{
		m_minionType = type;
		m_creatureType = creature.creature;
		
		if (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER)
		{
			SetButtonType(DeployButtonType.GuildBanner);
			if (GuildBannerIcon != null)
			{
                GuildBannerIcon.Set(GameManager.CurrentPlayer.guild_icon);
			}
			
			// The banner count comes from the guild army total, not from creature.count.
			SetCount(GameManager.CurrentPlayer.army.GetCount(ArmyType.ARMY_GUILD));
		}
		else if (m_minionType == MinionType.MT_COMMON)
		{
			SetButtonType(DeployButtonType.Creature);
			Icon.spriteName = DkUtil.GetCreatureSpriteName(m_creatureType, DkUtil.CreatureSpriteType.Deployable);
			SetCount(creature.count);
		}
		else // Immortal
		{
			SetButtonType(DeployButtonType.Immortal);
			// ImmortalIcon is optional; without it the shared Icon sprite shows the immortal.
			if (ImmortalIcon != null)
			{
				ImmortalIcon.spriteName = DkUtil.GetCreatureSpriteName(m_creatureType, DkUtil.CreatureSpriteType.Deployable);
			}
			else
			{
				Icon.spriteName = DkUtil.GetCreatureSpriteName(m_creatureType, DkUtil.CreatureSpriteType.Deployable);
			}
			SetTier(creature.creature);
			SetCount(creature.count);
			
			if (type == MinionType.MT_ACTIVE_IMMORTAL)
			{
				if (armyData != null)
				{
					// A remaining cooldown above zero starts the button Disabled, which lets
					// Update run the revive timer.
					m_ownedImmortal = armyData.GetActiveImmortal();				
					
					bool isInCooldown = ((m_ownedImmortal != null) && (m_ownedImmortal.CooldownTimeLeftMS > 0));
					SetButtonState(isInCooldown ? ButtonState.Disabled : ButtonState.None);
				}
			}
            
            if (PurchaseButton != null)
            {
                PurchaseButton.SetActive(false);
            }
		}
		
		RefreshIndicators();
	}

	/// <summary>
	/// Shows or hides the core sprites, then RefreshIndicators narrows them by type, so showing an
	/// immortal still keeps its count label hidden.
	/// </summary>
	public bool Visible
	{
		get { return m_visible; }
		set { m_visible = value; 

			Background.gameObject.SetActive(m_visible);
			Border.gameObject.SetActive(m_visible);
			Icon.gameObject.SetActive(m_visible);
			IconForeground.gameObject.SetActive(m_visible);
			BannerBackground.gameObject.SetActive(m_visible);
			CountLabel.gameObject.SetActive(m_visible);
			CountBackground.gameObject.SetActive(m_visible);
			RefreshIndicators();
		}
	}

	/// <summary>
	/// Backed by the collider's enabled flag; with the collider off, the button receives no press
	/// events.
	/// </summary>
	public bool Pressable
	{
		get
		{
			return ButtonCollider.enabled;
		}
		set
		{
			ButtonCollider.enabled = value;
		}
	}
	
	public void SetEmptySlot()
	{
		SetButtonType(DeployButtonType.Empty);
	}
	
	/// <summary>
	/// Banner holders write to GuildCountLabel when it exists. A common creature reaching zero
	/// triggers ShowNoUnitsLeft each time a zero is set.
	/// </summary>
	private void SetCount(uint count)
	{
		m_count = count;
		if ((GuildCountLabel != null) && (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER))
		{
			GuildCountLabel.text = StringTables.Ui["GENERIC_MULTIPLE_FORMAT", m_count];	
		}
		else
		{
			CountLabel.text = StringTables.Ui["GENERIC_MULTIPLE_FORMAT", m_count];	
		}
		
		if ((m_count == 0) && (m_minionType == MinionType.MT_COMMON))
		{
			ShowNoUnitsLeft();
		}
	}
	
	/// <summary>
	/// Immortal and creature tiers come from player progression, but captured immortals read the
	/// tier stored on the army. TierLabel is optional.
	/// </summary>
	private void SetTier(string creatureType)
	{
		if(TierLabel != null)
		{
            uint tier = DisplayTier(GameManager.CurrentPlayer.GetCreatureTier(creatureType));
			// Immortal tiers are not in creature_progession, get it from army
			if (m_minionType == MinionType.MT_CAPTURED_IMMORTAL)
			{
				tier = DisplayTier(GameManager.CurrentPlayer.army.captured_immortal.tier);
			}
			
			TierLabel.text = tier.ToString();
		}
	}

    /// <summary>
    /// Stored tiers start at zero, so a stored 0 displays as "1".
    /// </summary>
    private uint DisplayTier(uint tier)
    {
        // offset the core data tiers here
        return tier + 1;
    }
	
	/// <summary>
	/// Shows the overlay and tells the owner that this creature type is used up.
	/// </summary>
	private void ShowNoUnitsLeft()
	{
		NoUnitsOverlay.gameObject.SetActive(true);

        if (OnCreatureDepleted != null)
        {
            OnCreatureDepleted(this);
        }
	}
	
	/// <summary>
	/// Alternates between the control icon and the normal icon. Trace with 5 s and 0.5 s: each loop
	/// takes 0.5 s twice, and after five loops the timer reaches exactly 0, because 0.5 is exact in
	/// binary floating point. It ends on the normal icon, then clears the flag.
	/// </summary>
	private IEnumerator FlashControlIcon()
	{
		m_flashingControlIcon = true;
        float timer = c_totalFlashTime;
		while (timer > 0)
		{
			ControlIcon.gameObject.SetActive(true);
			Icon.gameObject.SetActive(false);
			IconForeground.gameObject.SetActive(false);
			BannerBackground.gameObject.SetActive(false);
			yield return new WaitForSeconds(c_singleFlashTime);
			timer -= c_singleFlashTime;
			
			ControlIcon.gameObject.SetActive(false);
			Icon.gameObject.SetActive(true);
			if (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER)
			{
				IconForeground.gameObject.SetActive(true);
				BannerBackground.gameObject.SetActive(true);
			}
			
			// Skips the second wait if the first already used up the budget.
			if (timer > 0)
			{
				yield return new WaitForSeconds(c_singleFlashTime);
				timer -= c_singleFlashTime;
			}	
		}
		
		m_flashingControlIcon = false;
	}
	
	/// <summary>
	/// With too few gems, it shows the gem error and returns, leaving the purchase button open.
	/// Otherwise it asks the creature manager to revive the controlled creature. If either manager
	/// is missing, no revive is attempted, but the UI is still reset.
	/// </summary>
	public void OnPurchaseClicked()
	{
		if (GameManager.CreatureManager != null && GameManager.CurrentPlayer != null)
		{
			if (GameManager.CurrentPlayer.gems < DkUtil.GetReviveImmortalGemCost())
			{
				DialogWindow.ShowGemsError();
				return;
			}
			else
			{
      	        GameManager.CreatureManager.ReviveImmortalDuringCombat(m_controlledCreature);
			}
        }

        SetButtonState(ButtonState.None);
		ReviveIcon.gameObject.SetActive(false);
        PurchaseButton.SetActive(false);
	}
	
	#endregion // Button Initial State
	
	#region Button State
	
	/// <summary>
	/// The type is stored even when a view reference is missing and the early return skips all the
	/// view switching. Only Empty touches BackgroundView and EmptyView, and no case turns them
	/// back.
	/// </summary>
	private void SetButtonType(DeployButtonType buttonType)
	{
		m_buttonType = buttonType;
		if ((ImmortalView == null) || (CreatureView == null) || (GuildBannerIcon == null))
		{
			return;
		}
		
		SelectedBorder.gameObject.SetActive(false);
		
		switch (m_buttonType)
		{
			case DeployButtonType.Creature:
			{
				GuildBannerIcon.gameObject.SetActive(false);
				ImmortalView.SetActive(false);
				CreatureView.SetActive(true);
				break;
			}
			
			case DeployButtonType.Immortal:		
			{
				GuildBannerIcon.gameObject.SetActive(false);
				ImmortalView.SetActive(true);
				CreatureView.SetActive(false);
				break;
			}
			
			case DeployButtonType.GuildBanner:		
			{
				GuildBannerIcon.gameObject.SetActive(true);
				ImmortalView.SetActive(false);
				CreatureView.SetActive(false);
				break;				
			}
			
			case DeployButtonType.Empty:		
			{
				GuildBannerIcon.gameObject.SetActive(false);
				ImmortalView.SetActive(false);
				CreatureView.SetActive(false);
				BackgroundView.SetActive(false);
				EmptyView.gameObject.SetActive(true);
				break;
			}
		}
	}
	
	// Set the state of this button.
	private void SetButtonState(ButtonState state)
	{
		// None and Selected clear TimerEnabled and remove the grayscale; Selected also turns the
		// collider on. Disabled only grays the sprites and leaves Pressable and TimerEnabled as
		// they were.
		m_toggleState = state;
		switch (m_toggleState)
		{
			case ButtonState.None:
			// Any value not listed is drawn as None.
			default:
			{
				Border.color = NormalBorderTint;
				Background.color = NormalBgTint;
				Icon.grayscale = false;
	            IconForeground.grayscale = false;
	            BannerBackground.grayscale = false;
				TimerEnabled = false;
				ImmortalIcon.grayscale = false;
				break;
			}
			
			case ButtonState.Selected:
			{
				Border.color = SelectedBorderTint;
				Background.color = SelectedBgTint;
				Icon.grayscale = false;
				IconForeground.grayscale = false;
				BannerBackground.grayscale = false;
                Pressable = true;
				TimerEnabled = false;
				ImmortalIcon.grayscale = false;
				break;
			}
			
			case ButtonState.Disabled:
			{
				Border.color = GrayscaleBorderTint;
				Background.color = GrayscaleBgTint;
				Icon.grayscale = true;
				IconForeground.grayscale = true;
				BannerBackground.grayscale = true;
				ImmortalIcon.grayscale = true;
				break;
			}
		}
	}
	
	/// <summary>
	/// Re-derives the per-type sprites, all gated by m_visible. The captured icon is shown only for
	/// captured immortals, the count only for common creatures and banners, and the foreground and
	/// banner background only for banners.
	/// </summary>
	private void RefreshIndicators()
	{
		if (CapturedIcon != null)
		{
			CapturedIcon.gameObject.SetActive((m_visible) && (m_minionType == MinionType.MT_CAPTURED_IMMORTAL));
		}
		
		if (CountLabel != null)
		{
			CountLabel.gameObject.SetActive((m_visible) && ((m_minionType == MinionType.MT_COMMON) || (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER)));
		}
		
		if (CountBackground != null)
		{
			CountBackground.gameObject.SetActive((m_visible) && ((m_minionType == MinionType.MT_COMMON) || (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER)));
		}
		
		if (IconForeground != null)
		{
			IconForeground.gameObject.SetActive((m_visible) && (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER));
		}
		
		if (BannerBackground != null)
		{
			BannerBackground.gameObject.SetActive((m_visible) && (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER));
		}
	}
	
	#endregion // Button State
	
	#region Other Methods

	public bool IsEnabled
	{
		get { return m_toggleState != ButtonState.Disabled; }
	}
	
	/// <summary>
	/// Common creatures stay in Deploy mode so that more can be placed. Other minion types become
	/// controllable after one deploy: they are deselected, switched to Control, and start flashing.
	/// </summary>
	public void Deploy(IntVector2 tile)
	{		
        if (OnDeploy != null)
        {
            OnDeploy(this, tile);
        }

		if (m_minionType != MinionType.MT_COMMON)
		{
			SetSelected(false);
			State = DeployButtonBehavior.Control;
			StartCoroutine("FlashControlIcon");
		}
	}

    /// <summary>
    /// Does nothing at zero. The banner count is not decremented here because spawn events recount
    /// it from the guild army. Multiplying to.z by a random sign each time keeps the wobble
    /// direction random.
    /// </summary>
    public void DecrementCount()
    {
        if (m_count != 0)
        {
			if (m_minionType != MinionType.MT_GUILD_BANNER_HOLDER)
			{
				SetCount(m_count - 1);
			}
            TweenDecremented.to.z *= MathI.RandomSign();
            TweenDecremented.enabled = true;
            TweenDecremented.Reset();
            TweenDecremented.Play(true);
        }
    }
	
	// When creatures die, we need to determine if the deploy button should remain
	// or go. It should remain if the creature can revive, otherwise we should clear
	// the button state and allow the player to re-use the deploy button. We
	// should also remove listening to creature events in this case.
	private void CreatureManager_CreatureDied(Creature creature)
	{
		// Handlers are attached to the shared creature manager, so every subscribed button hears
		// every death and must filter for its own creature.
		if (ControlledCreature != creature)
		{
			return;
		}
		
		SetSelected(false);	// Clear focus of button
		StopCoroutine("FlashControlIcon");
		m_flashingControlIcon = false;
		
		// Dead immortals are grayed until a revive or the cooldown check in Update.
		if ((creature.MinionType == MinionType.MT_ACTIVE_IMMORTAL) || (creature.MinionType == MinionType.MT_CAPTURED_IMMORTAL))
		{
			SetButtonState(ButtonState.Disabled);
		}
		
		// Revivable creatures keep the button in Revive mode, except during PvP replays, where the
		// button is left deselected.
		if (creature.CanRevive())
		{
            // If we're in a replay, we can't revive the creature, so don't bother allowing the user 
            // to revive them
            if (!DkUtil.IsCurrentGameState<PvpReplayState>())
            {
            State = DeployButtonBehavior.Revive;
            ReviveIcon.gameObject.SetActive(true);
            }
		}
		else
		{
			// We're going to stop tracking this creature so we also need
			// to stop listening to events.

			RegisterForCreatureEvents(false);
			// Clearing the creature here means later events no longer match this button.
			ControlledCreature = null;
			
			// Captured immortals are never cleaned up
			if (creature.MinionType != MinionType.MT_CAPTURED_IMMORTAL)
			{
				// Non-captured dead creatures disappear from the bar; captured immortals stay
				// visible.
				Visible = false;
			}
				
	       	// The collider is turned off even when the button stays visible.
	       	Pressable = false;
		}
	}
	
	// When revive happens, the button "sees" the new creature. We need
	// to switch all events over to the revived creature.
	private void CreatureManager_CreatureRevived(Creature dazedCreature, Creature revivedCreature)
	{
		// The revived creature is a different object, so the setter moves the subscriptions to it
		// before returning to Control with a flash and normal tints.
		if (ControlledCreature != dazedCreature)
		{
			return;
		}
		
		ControlledCreature = revivedCreature;
		State = DeployButtonBehavior.Control;
		StartCoroutine("FlashControlIcon");

		SetButtonState(ButtonState.None);
	}
	
	/// <summary>
	/// Only banner holders react, and only to guild attacker spawns; they recount from the guild
	/// army.
	/// </summary>
	private void CreatureManager_CreatureSpawned(Creature creature, SpawnType spawnType, bool audio, bool vfx, Building spawnAtBuilding)
	{
		// Count on the guild sack needs to update if we spawn a creature
		// This update will get called whenever this DeployButton gets a spawn event for one of
		// 5 creatures. If we have more than one guild sack button these updates will be a bit wasteful.
		if (m_minionType == MinionType.MT_GUILD_BANNER_HOLDER && spawnType == SpawnType.ST_GUILD_ATTACKER)
		{	
			SetCount(GameManager.CurrentPlayer.army.GetCount(ArmyType.ARMY_GUILD));
		}
	}
	
	/// <summary>
	/// Does nothing without a controlled creature. Subscriptions are on the shared
	/// GameManager.CreatureManager, so each handler filters by creature or minion type.
	/// </summary>
	private void RegisterForCreatureEvents(bool register)
	{
		if (ControlledCreature == null)
		{
			return;
		}

		if (register == true)
		{
			GameManager.CreatureManager.CreatureDied += CreatureManager_CreatureDied;
	        GameManager.CreatureManager.CreatureRevived  += CreatureManager_CreatureRevived;
			GameManager.CreatureManager.CreatureSpawned += CreatureManager_CreatureSpawned;
		}
		else
		{
			GameManager.CreatureManager.CreatureSpawned -= CreatureManager_CreatureSpawned;
			GameManager.CreatureManager.CreatureRevived -= CreatureManager_CreatureRevived;
			GameManager.CreatureManager.CreatureDied -= CreatureManager_CreatureDied;
		}
	}
	#endregion // Other Methods
}
