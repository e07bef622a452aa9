/*
 * ShowWidget turns the combat summary into icon data and fills the grid, and InitIcon keeps each
 * created item in m_icons, the list that RevealWidget and ShowFinalContent play. RevealWidget
 * staggers the tweens and schedules OnIconsRevealed by name with Invoke, so renaming that method
 * breaks the reveal; SkipReveal cancels that call, so neither the event nor OnFinished comes from
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Scoreboard widget with the icons of the units and spells used in the raid, tweened in one after another.
// When the last icon is in, the bonus-star display is complete: the resources widget may reveal its bonuses.
public class VictoryDefeatIcons : VictoryDefeatWidget {
	public static event Action BonusStarDisplayCompleted;

	public GameObject Root;
	public UIGrid Grid;
	public ScoreboardListItem IconPrefab;
	public float IconRevealInterval = 0.15f;
	public float IconRevealTail = 0.5f;

	private readonly List<ScoreboardListItem> m_icons = new List<ScoreboardListItem>();

	public override void ShowWidget() {
		Root.SetActive( true );
		List<ScoreboardListItem.Data> data = BuildIconData( m_combatSummary );
		// InitIcon, the populate callback, appends every item it is given, so the list is emptied
		// first or a second show would double the icons.
		m_icons.Clear();
		DkUtil.PopulateGrid<ScoreboardListItem.Data, ScoreboardListItem>( Grid.transform, IconPrefab, data, InitIcon );
		Grid.Reposition();
	}

	public override void HideWidget() {
		Root.SetActive( false );
	}

	public override void RevealWidget() {
		m_skipReveal = false;
		Root.SetActive( true );
		for( int i = 0; i < m_icons.Count; i++ ) {
			m_icons[i].PlayTweenIn( i * IconRevealInterval );
		}
		// The callback waits for the whole stagger plus a tail: five icons at 0.15 s start their
		// tweens up to 0.6 s in, and the callback runs at 5 × 0.15 + 0.5 = 1.25 s.
		Invoke( "OnIconsRevealed", m_icons.Count * IconRevealInterval + IconRevealTail );
	}

	public override void SkipReveal() {
		m_skipReveal = true;
		CancelInvoke( "OnIconsRevealed" );
	}

	public override void ShowFinalContent( CombatSummary summary ) {
		Root.SetActive( true );
		foreach( ScoreboardListItem icon in m_icons ) {
			icon.PlayTweenIn( 0f );
		}
	}

	private void OnIconsRevealed() {
		if( BonusStarDisplayCompleted != null ) {
			BonusStarDisplayCompleted();
		}
		OnFinished();
	}

	private void InitIcon( ScoreboardListItem item, ScoreboardListItem.Data data, int index ) {
		// Entries flagged isSpell in BuildIconData take the spell setter.
		if( data.isSpell ) {
			item.SetDataAsSpell( data );
		} else {
			item.SetData( data );
		}
		m_icons.Add( item );
	}

	private static List<ScoreboardListItem.Data> BuildIconData( CombatSummary summary ) {
		List<ScoreboardListItem.Data> data = new List<ScoreboardListItem.Data>();
		if( summary == null ) {
			return data;
		}
		if( summary.UsedActiveImmortal() ) {
			data.Add( new ScoreboardListItem.Data( 1, summary.active_immortal_used, MinionType.MT_ACTIVE_IMMORTAL ) );
		}
		if( summary.UsedCapturedImmortal() ) {
			data.Add( new ScoreboardListItem.Data( 1, summary.captured_immortal_used, MinionType.MT_CAPTURED_IMMORTAL ) );
		}
		if( summary.UsedGuildBanner() ) {
			data.Add( new ScoreboardListItem.Data( 1, summary.guild_banner_used, MinionType.MT_GUILD_BANNER_HOLDER, summary.attacker_guild_icon ) );
		}
		foreach( KeyValuePair<string, uint> creature in summary.creatures ) {
			data.Add( new ScoreboardListItem.Data( creature.Value, creature.Key, MinionType.MT_MINION ) );
		}
		foreach( KeyValuePair<string, uint> spell in summary.spells ) {
			ScoreboardListItem.Data spellData = new ScoreboardListItem.Data( spell.Value, spell.Key );
			spellData.isSpell = true;
			data.Add( spellData );
		}
		// Sort uses the default comparer of Data, so the shown order comes from its comparison,
		// not from the order added above.
		data.Sort();
		return data;
	}
}
