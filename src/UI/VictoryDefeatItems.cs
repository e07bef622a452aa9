/*
 * ShowWidget fills the trophy label and the captured-immortal icon from m_combatSummary;
 * RevealWidget replays the tween and calls OnFinished by name after its duration, a call that
 * SkipReveal cancels.
 */
using UnityEngine;

// Scoreboard widget with what the raid won besides resources: the trophies (evil rating change) and a captured immortal.
public class VictoryDefeatItems : VictoryDefeatWidget {
	public GameObject Root;
	public UILabel TrophyLabel;
	public GameObject ImmortalObject;
	public UISprite ImmortalIcon;
	public UITweenGroup RevealTween;

	public override void ShowWidget() {
		TrophyLabel.text = DkUtil.FormatAmountText( m_combatSummary.elo_delta, true );
		// When nothing was captured the immortal object is switched off, so an icon set for an
		// earlier summary stays hidden.
		bool captured = m_combatSummary.CapturedTargetImmortal();
		ImmortalObject.SetActive( captured );
		if( captured ) {
			ImmortalIcon.spriteName = DkUtil.GetCreatureSpriteName( m_combatSummary.captured_target_immortal );
		}
	}

	public override void HideWidget() {
		Root.SetActive( false );
	}

	public override void RevealWidget() {
		m_skipReveal = false;
		Root.SetActive( true );
		RevealTween.Reset();
		RevealTween.Play();
		Invoke( "OnFinished", RevealTween.Duration );
	}

	public override void SkipReveal() {
		m_skipReveal = true;
		CancelInvoke( "OnFinished" );
	}

	public override void ShowFinalContent( CombatSummary summary ) {
		// Stored first because ShowWidget reads m_combatSummary, not its argument.
		m_combatSummary = summary;
		ShowWidget();
		Root.SetActive( true );
	}
}
