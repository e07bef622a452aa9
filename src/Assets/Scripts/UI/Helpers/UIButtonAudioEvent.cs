/*
 * Plays sounds for the click and press messages that reach this GameObject. Each sound is posted
 * through AudioController, and nothing plays while the component is disabled.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Mythic/Button Audio Event")]
public class UIButtonAudioEvent : MonoBehaviour
{
    [AudioEvent]
    public string ClickedEvent;

    [AudioEvent]
    public string ClickedVoice;

    [AudioEvent]
    public string PressDownEvent;

    [AudioEvent]
    public string PressUpEvent;


    void OnClick()
    {
        // The enabled flag is checked here because message callbacks can still arrive while the
        // component is disabled.
        if (enabled)
        {
            // An empty ClickedEvent falls back to the shared UI click sound, so every click makes
            // some sound. The press events below play nothing when unset.
            string clickedEvent = !string.IsNullOrEmpty(ClickedEvent) ? ClickedEvent : AudioController.Ui.Clicked;
            AudioController.PostEvent(clickedEvent);
            // The voice is posted with an extra 0.75 argument. Unlike the other fields, it has no
            // emptiness check before posting.
            AudioController.PostEvent(ClickedVoice, 0.75f);
        }
    }


    void OnPress(bool pressed)
    {
        if (this.enabled)
        {
            if (pressed)
            {
                if (!string.IsNullOrEmpty(PressDownEvent))
                {
                    AudioController.PostEvent(PressDownEvent);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(PressUpEvent))
                {
                    AudioController.PostEvent(PressUpEvent);
                }
            }
        }
    }
}
