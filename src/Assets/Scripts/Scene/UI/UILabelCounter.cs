/*
 * Animates a label counting to a target along an eased curve, writing each step through a
 * string-table format. BeginCounter restarts one coroutine by name, so a new call cancels the
 * running one and continues from the value currently shown.
 */
using System.Collections;
using UnityEngine;

public class UILabelCounter : MonoBehaviour {
	public UILabel Label;
	
	public string LabelPrefix = string.Empty;
	public string LabelSuffix = string.Empty;
	public int InitialValue = 0;
	public float counterRate = 800f;
	public float minInterpolateDuration = 0.25f;
	public float maxInterpolateDuration = 0.5f;
	public int MaxValue = int.MaxValue; // Will cap out process/display of value if higher than max (relayed to strings format via {1})
	
	public string FormatKey = "GENERIC_NUMBER_FORMAT"; // Format of the number with Prefix and Suffix added on
	public string StringTableName = "ui";
	
	private long m_value = long.MaxValue;
	private long m_interpolatedValue;
	
	public float Duration {
		get {
			// Distance divided by counterRate, clamped: 0 to 100 at 800 gives 0.125, raised to
			// 0.25; 0 to 1000 gives 1.25, cut to 0.5.
			float duration = Mathf.Abs(m_interpolatedValue - m_value) / counterRate;
			duration = Mathf.Clamp( duration, minInterpolateDuration, maxInterpolateDuration );
			return duration;
		}
	}
	
	public void Awake() {
		m_value = InitialValue;
		m_interpolatedValue = InitialValue;
		
		if( StringTableName == string.Empty ) {
			StringTableName = "ui";
		}
	}
	
	public void Start() {}
	
	public float BeginCounterFrom( long from, long to ) {
		m_interpolatedValue = from;
		return BeginCounter( to );
	}
	
	public float BeginCounter( long to ) {
		m_value = to;
		StopCoroutine( "InterpolateLabelValue" );
		StartCoroutine( "InterpolateLabelValue" );
		// The coroutine's first step leaves the interpolated value at its start, so this matches
		// the animation's length.
		return Duration;
	}
	
	protected IEnumerator InterpolateLabelValue() {
		long from = m_interpolatedValue;
		long to = m_value;
		
		float duration = Duration;
		float timeLeft = duration;
		while( timeLeft > 0 ) {
			m_interpolatedValue = (long)Mathf.SmoothStep( from, to, 1 - (timeLeft / duration) );
			
			SetLabel( m_interpolatedValue );
			yield return null;
			
			timeLeft -= Time.deltaTime;
		}

		// Snaps to the exact target, since the eased steps stop once time runs out.
		m_interpolatedValue = to;
		SetLabel( to );
	}
	
	public virtual void SetLabel( long amount ) {
		if( Label != null ) {
			StringTable stringTable = StringTables.GetTableByName( StringTableName.ToLower() );

			if( stringTable != null ) {
				// The format receives the amount and MaxValue as its two arguments.
				Label.text = LabelPrefix + stringTable[FormatKey, amount, MaxValue] + LabelSuffix;
			}
		}
	}
}
