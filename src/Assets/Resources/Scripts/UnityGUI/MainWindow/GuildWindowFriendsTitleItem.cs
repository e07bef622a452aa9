/*
 * Shows a title row with the icon of a third-party invite service, and on click passes itself and
 * that service to whichever handler is assigned.
 */
using dkprotocol;
using dkprotoserialize;
using UnityEngine;

public class GuildWindowFriendsTitleItem : MonoBehaviour
{
    public GuildInviteRequest.ThirdParty Service
    {
        get
        {
            return m_service;
        }
    }
    public UILabel DisplayName = null;
    public UIDragPanelContents DragPanelContents = null;
    public UISprite Icon = null;
    public System.Action<GuildWindowFriendsTitleItem, GuildInviteRequest.ThirdParty> OnInviteButtonClick;
    /// <summary>
    /// Starts as FACEBOOK, so a click before SetService is called reports FACEBOOK.
    /// </summary>
    private GuildInviteRequest.ThirdParty m_service = GuildInviteRequest.ThirdParty.FACEBOOK;

    public void OnClick()
    {
        // If no handler is assigned, the click does nothing.
        if (OnInviteButtonClick != null)
        {
            OnInviteButtonClick(this, m_service);
        }
    }

    /// <summary>
    /// The service is stored first, so any value without a case below still gets stored and
    /// reported on click, but the sprite stays unchanged. Icon must be assigned before this is
    /// called.
    /// </summary>
    public void SetService(GuildInviteRequest.ThirdParty service)
    {
        m_service = service;
        switch (service)
        {
            case GuildInviteRequest.ThirdParty.FACEBOOK:
                {
                    Icon.spriteName = "icon_facebook";
                }
                break;

            case GuildInviteRequest.ThirdParty.NONE:
                {
                    Icon.spriteName = string.Empty;
                    // Only this case changes whether the icon is active; FACEBOOK and PLAY leave
                    // it as it was.
                    Icon.gameObject.SetActive(false);
                }
                break;

            case GuildInviteRequest.ThirdParty.PLAY:
                {
                    Icon.spriteName = "icon_google_play";
                }
                break;

        }
    }
}
