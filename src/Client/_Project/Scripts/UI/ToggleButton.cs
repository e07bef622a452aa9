/*
 * Two-state button showing on/off text and background colour, saving its state in PlayerPrefs when
 * a key is set; a click flips the state and calls the callback for the new state.
 */
using UnityEngine;
using System;

public class ToggleButton : MonoBehaviour {
	public GameObject ParentObject;
	public UILabel Label;
	public UISprite Background;
	public Color OnColor;
	public Color OffColor;
	public string OnText;
	public string OffText;
	public string PlayerPrefKey;
	public ToggleState InitialState;
    public System.Action OnCallback;
    public System.Action OffCallback;
	
	ToggleState m_state;
	bool m_stateSet;
	
	public enum ToggleState
	{
		OFF = 0,
		ON = 1
	}


    public bool ToggleStateOn
    {
        get { return m_state == ToggleState.ON; }
    }

	void Start() {
		// Without a key, InitialState applies only if SetToggleState has not run before Start.
		if(string.IsNullOrEmpty(PlayerPrefKey) && !m_stateSet ) {
			m_state = InitialState;
		}
		UpdateButton();
	}

	void OnEnable() {
		if(!string.IsNullOrEmpty(PlayerPrefKey)) {
			// Reloaded on every enable, so a saved value overrides any in-memory state.
			m_state = (ToggleState)PlayerPrefs.GetInt(PlayerPrefKey, (int)InitialState);
		}
		UpdateButton();
	}

	public void Show(bool show) {
		ParentObject.SetActive(show);
	}

	public void SetToggleState(ToggleState state) {
		m_state = state;
		if(!string.IsNullOrEmpty(PlayerPrefKey)) {
			PlayerPrefs.SetInt(PlayerPrefKey, (int)m_state);
		}
		UpdateButton();
		m_stateSet = true;
	}

	public void Toggle() {
		SetToggleState(ToggleStateOn ? ToggleState.OFF : ToggleState.ON);
	}

	void OnClick() {
		Toggle();
        // Checked after Toggle: a click from OFF runs OnCallback.
        if (ToggleStateOn && OnCallback != null)
        {
            OnCallback();
        }
        else if (!ToggleStateOn && OffCallback != null)
        {
            OffCallback();
        }
	}
	
	/// <summary>
	/// A null Label or Background is skipped, so either can be left unassigned.
	/// </summary>
	void UpdateButton() {
		if(Label != null) {
			Label.text = ToggleStateOn ? OnText : OffText;
			Label.MarkAsChanged();
		}
		
		if(Background != null) {
			Background.color = ToggleStateOn ? OnColor : OffColor;
		}
	}
}
