/*
 * Fills one scoreboard slot with a creature, spell or mana entry, and sorts entries into display
 * order. SetData picks a path from the Data flags, and most paths end in HandleDefaultData, which
 * picks one of three image targets and writes the count label. m_useFullIcon is set only on the
 * creature path and kept between calls, so a later spell or mana call reuses its last value.
 */
using dkcoretypes;
using dkprotocol;
using UnityEngine;

public class ScoreboardListItem : MonoBehaviour {
	public enum ItemTypes {
		None,
		Creature,
		Spell
	}
	
	/// <summary>
	/// The two-argument constructor leaves both kind flags false, so SetData treats such an entry
	/// as mana unless isSpell is set afterward.
	/// </summary>
	public class Data : System.IComparable<Data> {
		public uint count;
		public string itemName;
		public int tier;
		public bool isCreature;
		public bool isSpell;
		public MinionType type;
		public uint guildIcon;
		
		public Data( uint count, string creature, MinionType type ) : this( count, creature, type, 0 ) {
		}
		
		public Data( uint count, string creature, MinionType type, uint guildIcon ) {
			this.count = count;
			itemName = creature;
			this.type = type;
			this.guildIcon = guildIcon;
			isCreature = true;
		}
		
		public Data( uint count, string itemName ) {
			this.count = count;
			this.itemName = itemName;
		}

		public int CompareTo( Data other ) {
			return CompareTo( other, false );
		}
		
		/// <summary>
		/// Compares this data's corresponding creature image's displaying order to another data that also corresponds to a creature.
		/// 
		/// Immortal type minions are not counted as creatures.
		/// If data.isCreature is false, that means either the data corresponds to a spell or a currency, both of which should be differentiated from creatures.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <param name="reverseCreatures">Reverses the order.</param>
		public int CompareTo( Data other, bool reverseCreatures ) {
			// Returns the difference of the two display values, where negative puts this first. An
			// active immortal (-3) against a creature with display_order 5 gives -8, so the
			// immortal comes first; reversed it gives 8.
			if( reverseCreatures ) {
				return GetCreatureDisplayOrderValue( other ) - GetCreatureDisplayOrderValue( this );
			} else {
				return GetCreatureDisplayOrderValue( this ) - GetCreatureDisplayOrderValue( other );
			}
		}
		
		/// <summary>
		/// The minion type checks come first, for any entry: active immortal -3, captured immortal
		/// -2, banner holder -1. After those come a creature's store display_order, then spells at
		/// 100 plus their spell-list index, so the third spell gets 102. Anything else, including a
		/// creature without a store layout, gets -20.
		/// </summary>
		private static int GetCreatureDisplayOrderValue( Data data ) {
			TieredCreatureData tieredCreatureData = data.isCreature ? GameManager.CoreData.GetTieredCreatureData( data.itemName ) : null;
			int spellStartingIndex = 100;
			
			if( data.type == MinionType.MT_ACTIVE_IMMORTAL ) {
				return -3;
			}
			
			if( data.type == MinionType.MT_CAPTURED_IMMORTAL ) {
				return -2;
			}
			
			if( data.type == MinionType.MT_GUILD_BANNER_HOLDER ) {
				return -1;
			}
			
			if( tieredCreatureData != null && tieredCreatureData.store_layout != null ) {
				return tieredCreatureData.store_layout.display_order;
			}
			
			int spellIndex = GameManager.CoreData.spells.IndexOf( data.itemName );
			if( spellIndex >= 0 ) {
				return spellIndex + spellStartingIndex;
			}
			
			// default to before a creature
			return -20;
		}
	}
	
	public GameObject IconParent;
	public UIImage IconImage;
	public UISprite Icon;
	public Vector2 IconBounds;
	
	public UIImage FullIconImage;
	public Vector2 TotalBounds;
	
	public UITweener TweenIn;
	public UITweener TweenOut;
	public UITweenGroup LevelUpTween;
	
	public GameObject Background;
	public UILabel LevelLabel;
	public GameObject LevelObject;
	public UILabel CountLabel;
	public GameObject CountObject;
	
	public UISprite CapturedOverlay;
	
	public UISprite BannerBackground;
	public UISprite IconForeground;
	
	public GameObject IconView;
	public GameObject FullIconView;
	public UISprite IconFill;
	public Color ManaBackgroundColor;
	
	protected Data m_data;
	protected bool m_useFullIcon;

	public float Width {
		get {
			// Uses the background's x scale when there is a background, otherwise the configured
			// TotalBounds width.
			return Background == null ? TotalBounds.x : Background.transform.localScale.x;
		}
	}
	
	public Data ItemData {
		get { return m_data; }
	}
	
	/// <summary>
	/// Creatures go through SetDataAsCreature, spells use the default spell sprite, and anything
	/// else uses itemName itself as the sprite name. Unlike SetDataAsSpell, this spell path leaves
	/// tier and count visibility untouched.
	/// </summary>
	public void SetData( Data data ) {
		if( data.isCreature ) {
			SetDataAsCreature( data );
		} else if( data.isSpell ) {
			string spellSpriteName = DkUtil.GetSpellSpriteName( data.itemName, DkUtil.SpellSpriteType.Default );
			
			SetData( spellSpriteName, data );
		} else { // mana
			SetData( data.itemName, data );
		}
	}
	
	public void SetData( string spriteName, Data data ) {
		m_data = data;
		HandleDefaultData( spriteName, m_data );
	}
	
	public void SetDataAsCreature( Data data ) {
		// Forcing isCreature also makes the entry sort as a creature.
		data.isCreature = true;
		m_data = data;
			
		ShowItemCount();
		HideItemTier();
		HandleCreatureData( m_data );
	}
	
	/// <summary>
	/// Uses the small victory sprite, then fills tier from the spell's display tier. The tier stays
	/// hidden, so callers must call ShowItemTier to show it.
	/// </summary>
	public void SetDataAsSpell( Data data ) {
		string spellSpriteName = DkUtil.GetSpellSpriteName( data.itemName, DkUtil.SpellSpriteType.VictorySmall );
		
		SetData( spellSpriteName, data );
		
		SetSpellData( data.itemName );
			
		ShowItemCount();
		HideItemTier();
	}

	public void SetDataAsMana( Data data ) {
		m_data = data;
		
		ShowItemCount();
		HideItemTier();
		
		if( IconFill ) {
			IconFill.color = ManaBackgroundColor;
		}
		
		HandleDefaultData( data.itemName, m_data );
	}

	public void PlayTweenIn( float delay ) {
		if( TweenIn != null ) {
			TweenIn.delay = delay;
			TweenIn.enabled = true;
			// Reset before Play restarts the tween from its beginning, even after an earlier run.
			TweenIn.Reset();
			TweenIn.Play( true );
		}
	}
	
	public void PlayTweenOut() {
		if( TweenOut != null ) {
			TweenOut.enabled = true;
			TweenOut.Reset();
			TweenOut.Play( true );
		}
	}
	
	/// <summary>
	/// Clamps at zero: tier 1 with amount -3 gives -2 and is stored as 0.
	/// </summary>
	public void IncreaseItemTier( int amount ) {
		m_data.tier += amount;
		m_data.tier = Mathf.Max( 0, m_data.tier );
	}
	
	public void ShowItemTier() {
		if( LevelObject != null ) {
			LevelLabel.text = m_data.tier.ToString();
			LevelObject.SetActive( true );
		}
	}
	
	public void HideItemTier() {
		if( LevelObject != null ) {
			LevelObject.SetActive( false );
		}
	}
	
	public void ShowItemCount() {
		if( CountObject != null ) {
			CountObject.SetActive( true );
		}
	}
	
	public void HideItemCount() {
		if( CountObject != null ) {
			CountObject.SetActive( false );
		}
	}
	
	/// <summary>
	/// Leaves tier unchanged when core data, the current player or the spell's tier data is
	/// missing.
	/// </summary>
	private void SetSpellData( string spell ) {
		if ( GameManager.CoreData == null || GameManager.CurrentPlayer == null ) {
			return;
		}
		
		TieredSpellData tieredSpellData = GameManager.CoreData.GetTieredSpellData( spell );
		if( tieredSpellData == null ) {
			return;
		}
		
		m_data.tier = DkUtil.GetSpellDisplayTier( spell );
	}

	private bool IsSpellAtMaxTier( int tier ) {
		if( GameManager.CoreData == null || GameManager.CurrentPlayer == null ) {
			return false;
		}
		
		TieredSpellData tieredSpellData = GameManager.CoreData.GetTieredSpellData( m_data.itemName );
		if( tieredSpellData == null ) {
			return false;
		}
		
		if( tier >= tieredSpellData.MaxTier ) {
			return true;
		}
		
		return false;
	}
	
	private void HandleCreatureData( Data data ) {
		// The banner holder draws the guild emblem in the small icon view with a fixed count of
		// one, and leaves m_useFullIcon as it was.
		if( data.type == MinionType.MT_GUILD_BANNER_HOLDER ) {
			if( IconForeground ) {
				IconForeground.gameObject.SetActive( true );
			}
			
			if( BannerBackground ) {
				BannerBackground.gameObject.SetActive( true );
			}
			
			if( CapturedOverlay ) {
				CapturedOverlay.gameObject.SetActive( false );
			}
			
			FullIconView.SetActive( false );
			IconView.SetActive( true );
			
			if( Icon && IconForeground ) {
				DkUtil.SetupGuildIcon( data.guildIcon, IconForeground, Icon );
			}
			
			if( IconImage && BannerBackground ) {
				IconImage.transform.localScale = BannerBackground.transform.localScale;
			}
			
			if( Icon ) {
				Icon.transform.localScale = Vector3.one;
			}
			
			if( CountLabel != null ) {
				CountLabel.text = StringTables.Ui["SCOREBOARD_ITEM_QUANTITY_FORMAT", 1];
			}
		} else {
			// Active or captured immortals use the full icon view; other creatures use the small
			// one.
			m_useFullIcon = data.type == MinionType.MT_CAPTURED_IMMORTAL || data.type == MinionType.MT_ACTIVE_IMMORTAL;
		
			if( IconForeground ) {
				IconForeground.gameObject.SetActive( false );
			}
			
			if( BannerBackground ) {
				BannerBackground.gameObject.SetActive( false );
			}
			
			bool useIconImage = IconImage != null;

			// Passes whether IconImage exists, so the returned name can differ between image-based
			// and sprite-based items.
			string spriteName = DkUtil.GetCreatureSpriteName( data.itemName, useIconImage );

			SetData( spriteName, data );
			
			if( CapturedOverlay != null ) {
				bool isCaptured = data.type == MinionType.MT_CAPTURED_IMMORTAL;
				CapturedOverlay.gameObject.SetActive( isCaptured );
			}
		}
	}

	/// <summary>
	/// Uses the full icon view, with count and tier hidden, when m_useFullIcon is set and
	/// FullIconImage exists. Otherwise it uses IconImage, and otherwise the Icon sprite. Icon is
	/// tinted white on every path, so it must be assigned even when an image widget is used.
	/// </summary>
	private void HandleDefaultData( string spriteName, Data data ) {
		if( m_useFullIcon && FullIconImage != null ) {
			FullIconView.SetActive( true );
			IconView.SetActive( false );

			HideItemCount();
			HideItemTier();
			
			FullIconImage.ImageName = spriteName;
		} else if( IconImage != null ) {
			FullIconView.SetActive( false );
			IconView.SetActive( true );
		
			IconImage.ImageName = spriteName;
		} else {
			FullIconView.SetActive( false );
			IconView.SetActive( true );

			Icon.spriteName = spriteName;
		}

		Icon.color = Color.white;
		
		if( CountLabel != null ) {
			CountLabel.text = StringTables.Ui["SCOREBOARD_ITEM_QUANTITY_FORMAT", data.count];
		}
	}
}
