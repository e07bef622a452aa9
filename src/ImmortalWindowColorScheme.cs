/*
 * Holds inspector-set colour palettes for the immortal window, grouped into six serializable
 * schemes. Each scheme has an enum naming its colours and a GetColor that maps an option to the
 * matching field. Awake stores the instance in a static field. The static GetColor overloads pick
 * the scheme by the option's enum type, so callers need no reference. Those static calls need an
 * instance to have run Awake first, or Instance is null.
 */
using UnityEngine;
using System;

public class ImmortalWindowColorScheme : MonoBehaviour {
	/// <summary>
	/// Singleton Implementation
	/// </summary>
	public static ImmortalWindowColorScheme Instance;
	
	public IconBorder Border;
	[Serializable]
	public class IconBorder {
		public enum Options {
			Active,
			Captured,
			CapturedActive,
			Reviving,
			RevivingActive,
			Unlocked,
			Locked,
			Selected,
			Default,
		}
		
		public Color Active;
		public Color Captured;
		public Color CapturedActive;
		public Color Reviving;
		public Color RevivingActive;
		public Color Unlocked;
		public Color Locked;
		public Color Selected;
		public Color Default;
		
		public Color GetColor( Options option ) {
			switch( option ) {
			case Options.Active: return Active;
			case Options.Captured: return Captured;
			case Options.CapturedActive: return CapturedActive;
			case Options.Reviving: return Reviving;
			case Options.RevivingActive: return RevivingActive;
			case Options.Unlocked: return Unlocked;
			case Options.Locked: return Locked;
			case Options.Selected: return Selected;
			case Options.Default: return Default;
			}
			
			// An option outside the enum, such as a cast integer, falls back to Default.
			return Default;
		}
	}
	
	public BackgroundTint Background;
	[Serializable]
	public class BackgroundTint {
		public enum Options {
			Captured,
			Reviving,
			Unlocked,
			Locked,
			Default,
		}
		
		public Color Captured;
		public Color Reviving;
		public Color Unlocked;
		public Color Locked;
		public Color Default;
		
		public Color GetColor( Options option ) {
			switch( option ) {
			case Options.Captured: return Captured;
			case Options.Reviving: return Reviving;
			case Options.Unlocked: return Unlocked;
			case Options.Locked: return Locked;
			case Options.Default: return Default;
			}
			
			// Values outside the enum fall back to Default.
			return Default;
		}
	}
	
	public TierIconTint Tier;
	[Serializable]
	public class TierIconTint {
		public enum Options {
			Enabled,
			Disabled,
		}
		
		public Color Enabled;
		public Color Disabled;
		
		public Color GetColor( Options option ) {
			switch( option ) {
			case Options.Enabled: return Enabled;
			case Options.Disabled: return Disabled;
			}
			
			// Values outside the enum fall back to Disabled.
			return Disabled;
		}
	}

	public ActionButton Button;
	[Serializable]
	public class ActionButton {
		public enum Options {
			/// <summary>
			/// The numeric values are explicit, so a cast integer maps to a fixed option. Field
			/// order differs from the enum, but the switch maps by name.
			/// </summary>
			BuyNowGold = 0,
			BuyNowStone = 1,
			BuyNowGems = 2,
			BuyNowCombatPoints = 3,
		}

		public Color BuyNowGold;
		public Color BuyNowStone;
		public Color BuyNowCombatPoints;
		public Color BuyNowGems;

		public Color GetColor( Options option ) {
			switch( option ) {
			case Options.BuyNowGold: return BuyNowGold;
			case Options.BuyNowStone: return BuyNowStone;
			case Options.BuyNowGems: return BuyNowGems;
			case Options.BuyNowCombatPoints: return BuyNowCombatPoints;
			}

			// Values outside the enum fall back to the gem colour.
			return BuyNowGems;
		}
	}

	public IdleText Idle;
	[Serializable]
	public class IdleText {
		public enum Options {
			SelectImmortal,
			ReadyForBattle,
		}
		
		public Color SelectImmortal;
		public Color ReadyForBattle;
		
		public Color GetColor( Options option ) {
			switch( option ) {
			case Options.SelectImmortal: return SelectImmortal;
			case Options.ReadyForBattle: return ReadyForBattle;
			}
			
			// Values outside the enum fall back to SelectImmortal.
			return SelectImmortal;
		}
	}

	public PurchaseCost Cost;
	[Serializable]
	public class PurchaseCost {
		public enum Options {
			Affordable,
			NotAffordable,
		}
		
		public Color Affordable;
		public Color NotAffordable;
		
		public Color GetColor( Options option ) {
			switch( option ) {
			case Options.Affordable: return Affordable;
			case Options.NotAffordable: return NotAffordable;
			}
			
			// Values outside the enum fall back to Affordable.
			return Affordable;
		}
	}

	void Awake() {
		Instance = this;
	}

	/// <summary>
	/// Convenience function to get an option from each color scheme.
	/// </summary>
	public static Color GetColor( IconBorder.Options option ) { return Instance.Border.GetColor( option ); }
	/// <summary>
	/// The overload is chosen by enum type: for example,
	/// GetColor(PurchaseCost.Options.NotAffordable) reads the Cost scheme.
	/// </summary>
	public static Color GetColor( BackgroundTint.Options option ) { return Instance.Background.GetColor( option ); }
	public static Color GetColor( TierIconTint.Options option ) { return Instance.Tier.GetColor( option ); }
	public static Color GetColor( ActionButton.Options option ) { return Instance.Button.GetColor( option ); }
	public static Color GetColor( IdleText.Options option ) { return Instance.Idle.GetColor( option ); }
	public static Color GetColor( PurchaseCost.Options option) { return Instance.Cost.GetColor( option ); }
}
