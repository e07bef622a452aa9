/*
 * Base result widget: it stores a combat summary and shows itself only when that summary is
 * non-null. Show, hide, reveal and skip are empty hooks for subclasses.
 */
using dkprotocol;
using UnityEngine;

public class VictoryDefeatWidget : MonoBehaviour, IVictoryDefeatWidget {
	public delegate void RevealFinished( IVictoryDefeatWidget thisWidget );	
	
	public event RevealFinished OnRevealFinished;
	
	protected CombatSummary m_combatSummary;
	protected bool m_skipReveal;

	public virtual void SetContent( CombatSummary summary ) {
		m_combatSummary = summary;
		if( m_combatSummary != null ) {
			ShowWidget();
		}
	}
	
	public virtual void ShowFinalContent( CombatSummary summary ) { }
	
	public virtual void HideWidget() {}
	public virtual void ShowWidget() {}
	public virtual void RevealWidget() {}
	public virtual void SkipReveal() {}
	
	protected virtual void OnFinished() {
		// Events are unregistered first; listeners hear nothing when m_skipReveal is set.
		RegisterForEvents( false );
		if ( !m_skipReveal && OnRevealFinished != null ) {
			OnRevealFinished( this );
		}
	}
	protected virtual void RegisterForEvents( bool register ) {}
	
	public void OnClose() {}
}
