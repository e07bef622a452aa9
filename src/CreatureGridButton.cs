/*
 * Drives one creature button in a grid: it shows the creature icon, the tier or count, the cost
 * and the requirement text, and turns presses into summon callbacks. A press creates a pending
 * touch. Update then fires the Clicked action once after a short hold, and again at shrinking
 * intervals while the press is held. OnRelease fires it once if the hold never reached the first
 * summon. Enabled state and grayscale together decide whether the disabled overlay shows. Update
 * leaves a touch untouched while the icon is gray or a tutorial is running.
 */
using System;
using UnityEngine;

/// <summary>
/// Controls a grid button.
/// Laying it out is up to containing script.
/// </summary>
public class CreatureGridButton : MonoBehaviour 
{
	// let it be default..
	private bool m_enabled;

	public UIDragPanelContents ButtonDragPanelContents, DisabledOverlayDragPanelContents;

	public UISprite Icon;
	public UISprite Background;
	public UISprite Border;

	public GameObject Button;
	public GameObject InfoButton;

	public CostDisplay CostDisplay;

	public Transform LevelTransform;
	public UILabel LevelText;
	public Transform CountTransform;
	public UILabel CountText;

	public UILabel RequirementText;

	public UISprite DisabledOverlay;

	public GameObject Badge;

	public UITweenGroup SummonTweenGroup;

	public Action<CreatureGridButton> Clicked;
	public Action<CreatureGridButton> InfoClicked;

	public Color BorderTintNormal, BorderTintGray;
	public Color BackgroundTintNormal, BackgroundTintGray;


	/// <summary>
	/// Shared by every button: any press sets it and any release clears it, so it tells whether
	/// some button is held, not which one.
	/// </summary>
	public static bool isPressed = false;

	private string m_creature;
	private uint m_tier;

	public string Creature { get { return m_creature; } }
	public uint Tier { get { return m_tier; } }
	/// <summary>
	/// Tier, but +1. Use when displaying tier names to the player.
	/// </summary>
	public uint DisplayTier { get { return m_tier + 1; } }

	public const float SummonPressDelay = 0.1f;
	public const float SummonInterval = 0.5f;
	public const float SummonMinDelay = 0.1f;
	public const float SummonHoldSpeedup = 1.2f;
	
	/// <summary>
	/// Per-press state. SummonTimer accumulates held time, Summoned marks that the first hold
	/// summon has fired, and SummonInterval is the current wait between repeat summons.
	/// </summary>
	private class TouchInfo
	{
		public bool Summoned;
		public float SummonTimer, SummonInterval;
	}
	/// <summary>
	/// Null when no press is in progress. OnClick creates it; OnRelease, ClearPendingTouch and a
	/// disabled Update clear it.
	/// </summary>
	private TouchInfo pendingTouch;

	void Update()
	{
		// Don't do anything if disabled
		if( !m_enabled )
		{
			pendingTouch = null;
		}
		// Allow to summon rapidly after press delay by holding
		else if( pendingTouch != null && !DkUtil.InAnyTutorial )
		{
			// Disabled
			if( Icon.grayscale )
			{
				// The touch is kept but its timer is frozen, so a gray button neither repeats nor
				// loses the press; releasing still summons once if nothing fired yet.
				return;
			}
			
			pendingTouch.SummonTimer += Time.deltaTime;
			// The first summon comes after holding past SummonPressDelay (0.1 s). The overshoot
			// stays in the timer, and the repeat interval starts at SummonInterval (0.5 s).
			if( !pendingTouch.Summoned && pendingTouch.SummonTimer > SummonPressDelay )
			{
				pendingTouch.Summoned = true;
				pendingTouch.SummonTimer -= SummonPressDelay;
				pendingTouch.SummonInterval = SummonInterval;
				OnSummon();
			}
			else if( pendingTouch.Summoned && pendingTouch.SummonTimer > pendingTouch.SummonInterval )
			{
				// Each repeat subtracts the interval just waited, then divides the interval by 1.2
				// down to a floor of 0.1 s. Waits go 0.5, about 0.417, about 0.347 and so on, and
				// reach the floor on the ninth repeat (0.5 / 1.2^9 is about 0.097).
				pendingTouch.SummonTimer -= pendingTouch.SummonInterval;
				pendingTouch.SummonInterval = Mathf.Max( pendingTouch.SummonInterval / SummonHoldSpeedup, SummonMinDelay );
				OnSummon();

				// optimization - if the user cannot afford what they're pressing, just release instead of trying every frame
				if( CostDisplay != null && !CostDisplay.CanAfford )
				{
					// Summoned is already true, so this release fires no extra summon, and the
					// later real release only resets the pressed flags.
					OnRelease();
				}
			}
		}
	}

	public void ResetCostColor()
	{
		if( CostDisplay != null )
		{
			CostDisplay.SetLabelColor( CostDisplay.AffordableItemCost );
		}
	}

	public void SetCreature( string creature )
	{
		m_creature = creature;
		SetIcon( creature );
	}

	public void SetCount( uint count )
	{
		// Shows e.g. "x3" for a count of 3 and switches the shared slot from tier to count.
		CountText.text = String.Format( "x{0}", count );
		ShowCount( true );
	}

	public void SetTier( uint tier, bool show = true ) 
	{
		// The tier is stored even without a LevelText. It is zero-based and shown plus one, so
		// tier 0 displays "1". Requirement text is refreshed only once a creature is set, so call
		// SetCreature first.
		m_tier = tier;
		if( LevelText != null ) 
		{
			LevelText.text = DisplayTier.ToString();

			if( show ) 
			{
				ShowTier( true );
			}
		}

		// Set the requirement text
		if( !String.IsNullOrEmpty( m_creature ) ) 
		{
			CheckRequirements();
		}
	}

	public void ShowCount(bool showing) 
	{
		// Count and tier share one slot: showing one hides the other.
		CountTransform.gameObject.SetActive( showing );
		LevelTransform.gameObject.SetActive( !showing );
	}

	public void ShowTier(bool showing) 
	{
		CountTransform.gameObject.SetActive( !showing );
		LevelTransform.gameObject.SetActive( showing );
	}

	public void HideCountAndTier() 
	{
		CountTransform.gameObject.SetActive( false );
		LevelTransform.gameObject.SetActive( false );
	}

	public void SetTrainCost( CreatureData tierData ) 
	{
		CostDisplay.SetCost( tierData.GetTrainCost() );
	}

	public void SetCost( CreatureData tierData ) 
	{
		CostDisplay.SetCost( tierData.GetCost() );
	}

	/// <summary>
	/// Cost can be hidden if you're at the max tier.
	/// </summary>
	public void ShowCost(bool showing) 
	{
		if( CostDisplay != null )
		{
			if( showing ) 
			{
				CostDisplay.Show();
			} 
			else 
			{
				CostDisplay.Hide();
			}
		}
	}

	public void SetEnabled( bool enabled ) 
	{
		m_enabled = enabled;
		// Toggles the BoxCollider so a disabled button stops receiving touches. The overlay shows
		// when the button is disabled or grayscale, the same rule SetGrayscale applies.
		UnityEngine.Collider collider = Button.GetComponent<BoxCollider>();
		collider.enabled = enabled;

		DisabledOverlay.gameObject.SetActive( Icon.grayscale || !enabled );
	}

	public bool IsEnabled()
	{
		return m_enabled;
	}

	public void SetGrayscale( bool grayscale )
	{
		Icon.grayscale = grayscale;
		Background.grayscale = grayscale;
		Border.grayscale = grayscale;
		DisabledOverlay.grayscale = grayscale;

		Border.color = grayscale ? BorderTintGray : BorderTintNormal;
		Background.color = grayscale ? BackgroundTintGray : BackgroundTintNormal;
		DisabledOverlay.gameObject.SetActive( Icon.grayscale || !m_enabled );
	}

	public void SetRequirementText(string text) 
	{
		if( RequirementText != null ) 
		{
			RequirementText.supportEncoding = true;
			RequirementText.text = text;
		}
	}

	public bool CheckRequirements() 
	{
		// Gets the requirement text for the current creature and tier from CreatureGrid and shows
		// it; returns true when that text is non-empty.
		string reqString = CreatureGrid.GetRequirementText( m_creature, m_tier );
		SetRequirementText( reqString );
		return !String.IsNullOrEmpty( reqString );
	}

	private void SetIcon(string creature) 
	{
		if( Icon != null ) 
		{
			// Get the rendered sprite name
			Icon.spriteName = DkUtil.GetCreatureSpriteName( creature, false );
			// Snaps to the sprite's native size before FitKeepingRatio scales it to the
			// background's size while keeping its aspect.
			Icon.MakePixelPerfect();

			// Fit within the bounds
			DkUtil.FitKeepingRatio( Icon.transform, Background.cachedTransform.localScale );
		}
	}

	/// <summary>
	/// We expect the animation to be as long as the button gets disabled.
	/// </summary>
	public void PulseButton() 
	{
		// Skipped while a press is pending or the button is disabled.
		if( pendingTouch == null && m_enabled )
		{
			PlayTween();
		}
	}

	private void PlayTween() 
	{
		if( SummonTweenGroup != null ) 
		{
			if( SummonTweenGroup.IsRunning ) 
			{
				// A running tween is left alone rather than restarted.
				return;
			}

			SummonTweenGroup.Play();
		}
	}

	public virtual void OnClick()
	{
		// Each press replaces any earlier pending touch with a fresh timer.
		pendingTouch = new TouchInfo();
        isPressed = true;
	}

	public virtual void OnRelease() 
	{
		if( pendingTouch != null )
		{
			// A release before the first hold summon counts as a tap and summons once; after hold
			// summons it adds none.
			bool isSummonedAlready = pendingTouch.Summoned;
			pendingTouch = null;
			
			if( !isSummonedAlready )
			{
				OnSummon();
			}
		}
        isPressed = false;
        // Also clears SummonWindow's held flag.
        SummonWindow.isBeingHeld = false;
	}

	public void ClearPendingTouch()
	{
		// Lets the owner drop a press so that neither Update nor OnRelease summons for it.
		pendingTouch = null;
	}

	private void OnInfoClick() 
	{
		OnInfoClicked();
	}

	private void OnSummon() 
	{
		// Every summon path ends here and forwards to Clicked only when a handler is assigned.
		if( Clicked != null ) 
		{
			Clicked(this);
		}
	}

	private void OnInfoClicked() 
	{
		if( InfoClicked != null ) 
		{
			InfoClicked(this);
			// Instantiate the given unit
			GameObject gameObject = BundleManager.LoadCreature( DkUtil.StripPrefabName( m_creature ) );
			if( gameObject != null ) 
			{
				CreatureController[] controllers = gameObject.GetComponentsInChildren< CreatureController >( true );
				if( controllers.Length > 0 ) 
				{
					AudioController.SetSwitch( AudioController.Groups.Creature, controllers[0].Audio.CreatureSwitch, this.gameObject );
					AudioController.PostEvent( AudioController.Creatures.Info, this.gameObject );
					AudioController.PostEvent( controllers[0].Audio.InfoButtonClicked, 0.7f /*delay seconds*/ );
				}
			}
		}
	}
}
