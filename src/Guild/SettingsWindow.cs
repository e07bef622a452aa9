using UnityEngine;

// The settings window's Facebook button: "connect" (ON) while signed out, "disconnect" (OFF) while signed in.
public class SettingsWindow : MonoBehaviour
{
    public static void SetupFacebookButton(ToggleButton button)
    {
        SocialController social = MonoSingleton<SocialController>.Instance;
        button.OnText = StringTables.Ui["SETTINGS_FACEBOOK_CONNECT"];
        button.OffText = StringTables.Ui["SETTINGS_FACEBOOK_DISCONNECT"];
        button.OffCallback = social.FacebookLogin;
        button.OnCallback = social.FacebookLogout;
        button.SetToggleState(social.FacebookAuthenticated ? ToggleButton.ToggleState.OFF : ToggleButton.ToggleState.ON);
    }
}
