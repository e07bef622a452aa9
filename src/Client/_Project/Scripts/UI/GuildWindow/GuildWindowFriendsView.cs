/*
 * Builds and drives the guild window's friends tab, which lists friends from the device's game
 * platform and from Facebook, offers sign-in and invite buttons, and grants the daily friend
 * tribute. PopulateFriends flattens both friend sources into m_friends and fills one sorted grid
 * with a title row per service followed by friend rows, and row callbacks refer back into
 * m_friends by index. SetupButtons and SetupExplanationStrings choose which sign-in buttons and
 * help texts appear, and move the list's clipping panel to fit. The SocialController events
 * subscribed in Awake rebuild the buttons or the list as login state and friend data change. The
 * tribute claim pays out resources from the count of qualifying friends and then refreshes the
 * tribute panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using dkprotocol;

public class GuildWindowFriendsView : MonoBehaviour
{
    public GameObject PlatformSocialButton;
    public GameObject FacebookButton;

    public ToggleButton FacebookToggleButton;

    public UISprite SocialPlatformButtonIcon;

    public UILabel SocialPlatformButtonLabel;

    public UILabel FriendsExplanationLabel;
    public UILabel NoFriendsLabel;

    public Transform ButtonLeft;
    public Transform ButtonCenter;
    public Transform ButtonRight;

    public GameObject FriendsContainer;
    public UIGrid     FriendsGrid;
    public UIDraggablePanel FriendsDragPanel;

    public GuildWindowFriendItem       FriendPrefab;
    public GuildWindowFriendsTitleItem FriendsTitlePrefab;

    public Transform FriendsListPanelBounds;
    public UIPanel   FriendsListPanel;
    public Transform FriendsListMid;
    public Transform FriendsListTop;
    /// <summary>
    /// The With/Without pairs of height, clip centre Y and bounds Y are passed together to
    /// RepostionFriendsList, depending on whether the explanation label is shown.
    /// WithExplanationPanelCenterY has no initializer, so it stays 0 unless it is set on the
    /// component.
    /// </summary>
    public float WithoutExplanationPanelHeight = 610f;
    public float WithExplanationPanelHeight = 466f;
    public float WithExplanationPanelCenterY;
    public float WithoutExplanationPanelCenterY = -27f;
    public float WithoutExplanationBoundsY = 278f;
    public float WithExplanationBoundsY = 233f;

    public GameObject TributePanel;
    public UILabel    TributeLabel;
    public UILabel    TributeGemLabel;
    public UILabel    TributeDreadstoneLabel;
    public UILabel    TributeClaimButtonLabel;
    public UIButton   TributeClaimButton;
    
    /// <summary>
    /// Set in Awake and false only on Amazon devices; it hides the platform sign-in button and the
    /// platform title row, and changes the platform no-friends text.
    /// </summary>
    bool SupportPlatformFriends;

    /// <summary>
    /// The one friend row whose action buttons are currently expanded, or null; OnButtonsShown and
    /// OnButtonsHidden keep it current so that only one row is open at a time.
    /// </summary>
    GuildWindowFriendItem m_selectedItem;

    /// <summary>
    /// Friends who count toward the tribute: platform friends whose profile reports that they play,
    /// plus every Facebook friend. Tribute amounts and the new-friend bonus are both derived from
    /// this count.
    /// </summary>
    int m_qualifiedFriends;
    /// <summary>
    /// Rebuilt on each PopulateFriends call, platform friends first and Facebook friends after. The
    /// row callbacks receive an index into this list, so it must not be reordered between
    /// populating and a button click.
    /// </summary>
    List<Friend> m_friends = new List<Friend>();

    void Awake()
    {
        // The grid orders its children by the names given in PopulateFriends, which is what keeps
        // each title row ahead of its own friends.
        FriendsGrid.sorted = true;

        // A static event, so the handler stays attached while the window is hidden; OnDestroy
        // removes it.
        GuildController.GuildInviteResponseReceived += GuildController_GuildInviteResponseReceived;

        MonoSingleton<SocialController>.Instance.OnFacebookLogin += SocialController_OnFacebookLogin;
        MonoSingleton<SocialController>.Instance.OnFacebookFriendsRetrieved += SocialController_OnFacebookFriendsRetreived;
        MonoSingleton<SocialController>.Instance.OnFacbookFriendsFailed += SocialController_OnFacebookFriendsFailed;
        MonoSingleton<SocialController>.Instance.OnFacebookLoggedOut += SocialController_OnFacebookLoggedOut;

        SettingsWindow.SetupFacebookButton(FacebookToggleButton);

        SocialPlatformButtonIcon.spriteName = "icon_google_play";

        // Default text with both services named; SetupButtons replaces it once it knows which
        // buttons are visible.
        FriendsExplanationLabel.text = StringTables.Guild["FRIENDS_SOCIAL_BUTTONS_EXPLANATION",
            StringTables.Guild["FRIENDS_BUTTON_FACEBOOK"],GetSocialPlatformName()];

        NoFriendsLabel.gameObject.SetActive(false);

        SupportPlatformFriends = true;
        if (SocialController.isDeviceAmazon())
        {
            SupportPlatformFriends = false;
        }
    }

    void OnDestroy()
    {
        GuildController.GuildInviteResponseReceived -= GuildController_GuildInviteResponseReceived;

        // Unsubscribing is skipped when the singleton instance is null, so destroying this view
        // does not fail in that case.
        if (MonoSingleton<SocialController>.Instance != null)
        {
            MonoSingleton<SocialController>.Instance.OnFacebookLogin -= SocialController_OnFacebookLogin;
            MonoSingleton<SocialController>.Instance.OnFacebookFriendsRetrieved -= SocialController_OnFacebookFriendsRetreived;
            MonoSingleton<SocialController>.Instance.OnFacbookFriendsFailed -= SocialController_OnFacebookFriendsFailed;
            MonoSingleton<SocialController>.Instance.OnFacebookLoggedOut -= SocialController_OnFacebookLoggedOut;
        }
    }

    public void Show() 
    {
        gameObject.SetActive(true);

        // Fills the list from the friend data SocialController already holds. When Facebook is
        // signed in, FacebookLoadFriends asks for fresh data, and if that raises
        // OnFacebookFriendsRetrieved the list is rebuilt.
        PopulateFriends();
        RefreshTribute();

        if ( MonoSingleton<SocialController>.Instance.FacebookAuthenticated )
        {
            MonoSingleton<SocialController>.Instance.FacebookLoadFriends();
        }

        // Runs after PopulateFriends, so its explanation text and list position win over those set
        // by SetupExplanationStrings.
        SetupButtons();

        // once viewed, remove the badge
        if ( BadgeController.IsBadgeEnabled("friend_tribute") )
        {
            BadgeController.DisableBadge("friend_tribute");
        }
    }

    public void RefreshTribute()
    {
        ShowFriendTributeText();
        // When claiming is not allowed yet, the button stays disabled and its label shows a
        // countdown formatted from the next allowed claim time.
        if ( DkUtil.CanClaimFriendsTribute(SyncClock.Current) )
        {
            TributeClaimButtonLabel.text = StringTables.Ui["HUD_BUTTON_CLAIM"];
            TributeClaimButton.isEnabled = true;
        }
        else
        {
            ulong nextRetrieveTimestampMS = DkUtil.NextFriendTributeClaimTime(SyncClock.Current);
            TributeClaimButtonLabel.text = DkUtil.FormatTimerTextMS(nextRetrieveTimestampMS);
            TributeClaimButton.isEnabled = false;
        }
    }

    public void Hide() 
    {
        gameObject.SetActive(false);
    }

    public void SetupButtons()
    {
        // Each button is offered only while its service is not yet signed in. Facebook also needs
        // its system switch enabled, and the platform button needs SupportPlatformFriends.
        bool hasFacebook = !MonoSingleton<SocialController>.Instance.FacebookAuthenticated && DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.FACEBOOK);
        bool hasGoogle = SupportPlatformFriends && !MonoSingleton<SocialController>.Instance.GC_IsUserAuthenticated();

        SocialPlatformButtonLabel.text = hasGoogle ? GetSocialPlatformName() : string.Empty;
        PlatformSocialButton.gameObject.SetActive(hasGoogle);

        // The toggle is reset to ON on every refresh, whatever state it was left in.
        FacebookToggleButton.SetToggleState(ToggleButton.ToggleState.ON);
        FacebookToggleButton.gameObject.SetActive(hasFacebook);

        // The label's component is enabled here, while SetupExplanationStrings switches its
        // GameObject; both must be on for the text to show.
        FriendsExplanationLabel.enabled = (hasFacebook || hasGoogle);

        // With help text showing, the list starts at the mid anchor and is shorter (466 by
        // default); without it, the list moves up to the top anchor with the taller height (610 by
        // default).
        if ( FriendsExplanationLabel.enabled )
        {
            RepostionFriendsList(FriendsListMid,WithExplanationPanelHeight,WithExplanationPanelCenterY,WithExplanationBoundsY);
        }
        else
        {
            RepostionFriendsList(FriendsListTop,WithoutExplanationPanelHeight,WithoutExplanationPanelCenterY,WithoutExplanationBoundsY);
        }

        // Two buttons take the left and right slots, and a lone button is centred. When neither is
        // shown, positions and text are left as they were, since the label is disabled anyway.
        if ( hasGoogle && hasFacebook )
        {
            PlatformSocialButton.gameObject.transform.localPosition = ButtonLeft.transform.localPosition;
            FacebookButton.gameObject.transform.localPosition = ButtonRight.transform.localPosition;

            FriendsExplanationLabel.text = StringTables.Guild["FRIENDS_SOCIAL_BUTTONS_EXPLANATION",
                StringTables.Guild["FRIENDS_BUTTON_FACEBOOK"], GetSocialPlatformName()];
        }
        else if (hasGoogle)
        {
            PlatformSocialButton.gameObject.transform.localPosition = ButtonCenter.transform.localPosition;
            FriendsExplanationLabel.text = StringTables.Guild["FRIENDS_SOCIAL_BUTTON_SINGLE_EXPLANATION",
                GetSocialPlatformName()];
        }
        else if (hasFacebook)
        {
            FacebookButton.gameObject.transform.localPosition = ButtonCenter.transform.localPosition;
            FriendsExplanationLabel.text = StringTables.Guild["FRIENDS_SOCIAL_BUTTON_SINGLE_EXPLANATION",
                StringTables.Guild["FRIENDS_BUTTON_FACEBOOK"]];
        }
    }

    public void SetupExplanationStrings()
    {
        // Unlike SetupButtons, these flags are true when the service is already signed in. Strings
        // stay empty in the cases that set nothing, and an empty string hides the matching label
        // below.
        bool hasFacebook = MonoSingleton<SocialController>.Instance.FacebookAuthenticated;
        bool hasGoogle = MonoSingleton<SocialController>.Instance.GC_IsUserAuthenticated();

        bool hasFacebookFriends = MonoSingleton<SocialController>.Instance.HasFacebookFriends;
        bool hasGoogleFriends = MonoSingleton<SocialController>.Instance.GC_HasFriends;

        string socialPlatfomText = GetSocialPlatformName();

        string explanationString = string.Empty;
        string noFriendsString = string.Empty;

        // With both services signed in there is no explanation text, and the no-friends label
        // appears only when neither service returned any friends.
        if (hasFacebook && hasGoogle)
        {
            if ( !hasFacebookFriends && !hasGoogleFriends )
            {
                noFriendsString = StringTables.Guild["NO_FRIENDS_LABEL",StringTables.Guild["FRIENDS_BUTTON_FACEBOOK"],socialPlatfomText];
            }
        }
        else if (hasFacebook)
        {
            explanationString = StringTables.Guild["FRIENDS_SOCIAL_BUTTON_SINGLE_EXPLANATION", socialPlatfomText];

            if ( !hasFacebookFriends )
            {
                noFriendsString = StringTables.Guild["NO_FRIENDS_SINGLE_LABEL",StringTables.Guild["FRIENDS_BUTTON_FACEBOOK"]];
            }
        }
        else if (hasGoogle)
        {
            explanationString = StringTables.Guild["FRIENDS_SOCIAL_BUTTON_SINGLE_EXPLANATION", StringTables.Guild["FRIENDS_BUTTON_FACEBOOK"]];

            if (!hasGoogleFriends )
            {
                noFriendsString = SupportPlatformFriends ? StringTables.Guild["NO_FRIENDS_SINGLE_LABEL",socialPlatfomText] : StringTables.Guild["NO_FRIENDS_LABEL"];
            }
        }
        else
        {
            explanationString = StringTables.Guild["FRIENDS_SOCIAL_BUTTONS_EXPLANATION", StringTables.Guild["FRIENDS_BUTTON_FACEBOOK"], socialPlatfomText];
        }

        // Comparing with string.Empty hides a label whenever its chosen text is empty.
        FriendsExplanationLabel.gameObject.SetActive(explanationString != string.Empty);
        FriendsExplanationLabel.text = explanationString;

        NoFriendsLabel.gameObject.SetActive(noFriendsString != string.Empty);
        NoFriendsLabel.text = noFriendsString;
    }

    /// <summary>
    /// Moves the friend container to the given anchor, then resizes the panel's clip rectangle and
    /// its bounds so that dragging stays inside the new visible area. The drag panel and grid are
    /// reset both before and after the clip change, so the layout is recomputed against the new
    /// clip area.
    /// </summary>
    public void RepostionFriendsList(Transform listTransfrom,float height,float panelCenterY, float boundsY)
    {
        FriendsContainer.transform.localPosition = listTransfrom.localPosition;
        FriendsDragPanel.ResetPosition();
        FriendsGrid.Reposition();

        // In the NGUI clip range, x and y are the centre and z and w the size. Only the centre Y
        // and the height change with layout; the X centre and the width are fixed here.
        Vector4 range = FriendsListPanel.clipRange;
        range.x = 467;
        range.y = panelCenterY;
        range.z = 935;
        range.w = height;

        // The panel's Y is zeroed so the clip centre Y passed in is measured from an unshifted
        // panel.
        FriendsListPanel.transform.localPosition = new Vector3(FriendsListPanel.transform.localPosition.x,0,
            FriendsListPanel.transform.localPosition.z);

        FriendsListPanel.clipRange = range;

        Vector3 scale = FriendsListPanelBounds.localScale;
        // The bounds object's Y scale serves as its height and is kept equal to the clip height,
        // so the drag limits match what is visible.
        scale.y = height;
        FriendsListPanelBounds.localScale = scale;

        Vector3 pos = FriendsListPanelBounds.transform.localPosition;
        pos.y = boundsY;
        FriendsListPanelBounds.transform.localPosition = pos;
        FriendsDragPanel.ResetPosition();
        FriendsGrid.Reposition();
    }
    public void PopulateFriends()
    {
        // Start from an empty list and a zero count, since this runs again on each Show, friend
        // retrieval and logout.
        m_friends.Clear();
        m_qualifiedFriends = 0;

        if ( MonoSingleton<SocialController>.Instance.GC_HasFriends )
        {
            foreach( DkUserProfile player in MonoSingleton<SocialController>.Instance.PlatformFriends )
            {
                Friend friend = new Friend();
                friend.displayName = player.userName;
                friend.userId = player.id;
                // Only platform friends can have plays false. Those rows are tinted and offered
                // the challenge action further down.
                friend.plays = player.playsDK;

                if (friend.plays)
                {
                    m_qualifiedFriends++;
                }

                friend.socialPlatfrom = SocialController.isDeviceAmazon() ? GuildInviteRequest.ThirdParty.PLAY : GuildInviteRequest.ThirdParty.PLAY;

                m_friends.Add(friend);
            }
        }

        if (MonoSingleton<SocialController>.Instance.HasFacebookFriends )
        {
            foreach( SocialController.FacebookFriend player in MonoSingleton<SocialController>.Instance.FacebookFriends.Values )
            {
                Friend friend = new Friend();
                friend.displayName = player.name;
                friend.userId = player.id;
                friend.socialPlatfrom = GuildInviteRequest.ThirdParty.FACEBOOK;
                // Every Facebook friend is treated as playing, so each one adds to the qualified
                // count and to the tribute request.
                friend.plays = true;

                m_qualifiedFriends++;

                m_friends.Add(friend);
            }
        }

        // create title items first to ensure correct ordering
        Action<GuildWindowFriendsTitleItem,GuildInviteRequest.ThirdParty,int> titlePopulate = ((item, service, childIndex) =>
        {
            item.OnInviteButtonClick = OnTitleInviteButtonClick;
            item.DragPanelContents.draggablePanel = FriendsDragPanel;

            if (service == GuildInviteRequest.ThirdParty.FACEBOOK)
            {
                item.DisplayName.text = StringTables.Guild["FRIENDS_BUTTON_FACEBOOK"];
                item.gameObject.SetActive(MonoSingleton<SocialController>.Instance.FacebookAuthenticated);
            }
                
            else
            {
                item.DisplayName.text = GetSocialPlatformName();

                bool activePlatformtem = SupportPlatformFriends && MonoSingleton<SocialController>.Instance.GC_IsUserAuthenticated();

                item.gameObject.SetActive(activePlatformtem);
            }

            item.SetService(service);
            // The name is the service's numeric value, for example "k" for service value k. Friend
            // rows of that service are named "k0", "k1" and so on, so the sorted grid puts the
            // header right before its friends.
            item.gameObject.name =  ((int)item.Service).ToString();

        });

        // Facebook is listed first, so its header is created before the platform header.
        GuildInviteRequest.ThirdParty[] titleservices = {
            GuildInviteRequest.ThirdParty.FACEBOOK,
            GuildInviteRequest.ThirdParty.PLAY };

        DkUtil.PopulateMixedGrid<GuildInviteRequest.ThirdParty,GuildWindowFriendsTitleItem>( 
            FriendsGrid.transform, FriendsTitlePrefab, titleservices, titlePopulate);

        // Captured by the lambda below and incremented once per callback, so each row's
        // FriendIndex is the order in which that row was populated. It equals the friend's
        // position in m_friends as long as PopulateMixedGrid calls back once per friend in list
        // order.
        int listIndex = 0;
        Action<GuildWindowFriendItem,Friend,int> friendPopulate = ((item, friend, childIndex) =>
            {
                item.DisplayName.text = DkUtil.SanitizePlayerInput(friend.displayName);
                item.FriendIndex = listIndex;
                item.OnInviteButtonClick = OnInviteButtonClick;
                item.OnTestButtonClick = OnTestButtonClick;
                item.OnVisitButtonClick = OnVisitButtonClick;
                item.OnChallengeButtonClick = OnChallengeButtonClick;

                // Every clickable part of the row is linked to the shared drag panel, so a drag
                // that starts on any button still scrolls the list.
                item.DragPanelContents.draggablePanel = FriendsDragPanel;
                item.VisitDragPanelContents.draggablePanel = FriendsDragPanel;
                item.InviteDragPanelContents.draggablePanel = FriendsDragPanel;
                item.TestDragPanelContents.draggablePanel = FriendsDragPanel;
                item.ChallengeDragPanelContents.draggablePanel = FriendsDragPanel;
                item.OnButtonsShown = OnButtonsShown;
                item.OnButtonsHidden = OnButtonsHidden;

                if (!friend.plays )
                {
                    item.BackgroundSprite.color = item.TintNoPlay;

                    item.ShowChallenge = true;
                }

                item.Service = friend.socialPlatfrom;
                // Service value followed by the grid child index, which keeps friends grouped
                // after their service's header when the grid sorts by name.
                item.gameObject.name = string.Format("{0}{1}", ((int)item.Service).ToString(),childIndex.ToString());
               
                listIndex++;
            });
    
        DkUtil.PopulateMixedGrid<Friend,GuildWindowFriendItem>( 
            FriendsGrid.transform, FriendPrefab, m_friends, friendPopulate);
        
        FriendsDragPanel.ResetPosition();
        FriendsGrid.Reposition();

        // Runs last so the no-friends and explanation labels reflect the friend data just loaded.
        SetupExplanationStrings();
    }

    public void OnPlatfromSocialButtonClick()
    {
        // Starts sign-in on the platform services again, and also requests another attempt when
        // the app resumes, since sign-in may take the player out of the app.
        MonoSingleton<SocialController>.Instance.ReauthenticateAndroidPlatformServices();
        MonoSingleton<SocialController>.Instance.ForceReauthenicateOnResume();
    }

    public void OnInviteButtonClick(GuildWindowFriendItem item, int friendIndex)
    {
        // Invitation-only guilds get an error dialog and no request is sent. Otherwise the invite
        // goes out by the friend's id and service, and the reply arrives later through
        // GuildController_GuildInviteResponseReceived.
        if (GameManager.GuildData.recruitingStatus == GuildRecord.GuildRecruitingStatus.InvitationOnly)
        {
            DialogWindow.ShowModal(StringTables.Guild["DIALOG_GUILD_ERROR_TITLE"], StringTables.Guild["DIALOG_GUILD_CLOSED"],
                new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"],null));
        }
        else
        {
            Friend friend = m_friends[friendIndex];
            GuildController.SendGuildInviteRequest(friend.userId,friend.socialPlatfrom);
        }
    }

    public void OnTestButtonClick(GuildWindowFriendItem item, int friendIndex)
    {
        Friend friend = m_friends[friendIndex];
        // Starts a friend test raid against this friend, identified by user id and social service.
        RaidSelectUtils.StartRaid(new SelectedRaid(null, null, SelectedRaid.RaidMode.TEST_FRIEND), false, 0, friend.userId,friend.socialPlatfrom);
    }

    public void OnVisitButtonClick(GuildWindowFriendItem item, int friendIndex)
    {
        Friend friend = m_friends[friendIndex];
        // Switching the game state leaves the guild window to visit the friend's dungeon.
        GameStateMachine.GameState = new VisitDungeonState(friend.userId,friend.socialPlatfrom);
    }

    public void OnChallengeButtonClick(GuildWindowFriendItem item, int friendIndex)
    {
        MonoSingleton<SocialController>.Instance.GC_InviteFriends(StringTables.Guild["FACEBOOK_GAME_INVITE"]);
    }

    /// <summary>
    /// The header's invite button sends a game invite through the service the header was created
    /// for.
    /// </summary>
    public void OnTitleInviteButtonClick(GuildWindowFriendsTitleItem item, GuildInviteRequest.ThirdParty service)
    {
        if (service == GuildInviteRequest.ThirdParty.FACEBOOK)
        {
            MonoSingleton<SocialController>.Instance.InviteFacebookFriends(StringTables.Guild["FACEBOOK_GAME_INVITE"]);
        }
        else
        {
            MonoSingleton<SocialController>.Instance.GC_InviteFriends(StringTables.Guild["FACEBOOK_GAME_INVITE"]);
        }
    }
    
    public void OnSocialPlatformLoggedIn()
    {
        SetupButtons();
    }

    public void OnButtonsShown(GuildWindowFriendItem item, int friendIndex)
    {
        // hide the previous buttons
        if (m_selectedItem != null && m_selectedItem != item)
        {
            m_selectedItem.HideButtons();
        }

        FriendsGrid.Reposition();
        m_selectedItem = item;
    }

    public void OnButtonsHidden(GuildWindowFriendItem item, int friendIndex)
    {
        // The selection is cleared only if the row being closed is the tracked one, so a late hide
        // from an older row does not drop the current selection.
        if (item == m_selectedItem)
        {
            m_selectedItem = null;
        }

        FriendsGrid.Reposition();
    }

    public void GuildController_GuildInviteResponseReceived(GuildInviteResponse msg)
    {
        // A pending request is not treated as an error and gets its own informational dialog.
        // Every other status falls through to the error mapping, where several statuses share one
        // message and unlisted ones get the general error.
        if (msg.status == GuildInviteResponse.ResponseStatus.PendingRequest)
        {
            DialogWindow.ShowModal(StringTables.Guild["INVITE_BUTTON"], StringTables.Guild["REQUEST_PENDING_LABEL"],
                new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], null));
        }
        else
        {
            string errorText = string.Empty;

            switch (msg.status)
            {
                case GuildInviteResponse.ResponseStatus.ErrorUserAlreadyInGuild:
                    errorText = StringTables.Guild["DIALOG_USER_ALREADY_IN_GUILD"];
                    break;
                case GuildInviteResponse.ResponseStatus.ErrorInviterNotInGood:
                    errorText = StringTables.Guild["DIALOG_INVITER_NOT_HIGH_ENOUGH_RANK"];
                    break;
                case GuildInviteResponse.ResponseStatus.ErrorGuildWindowClosed:
                    errorText = StringTables.Guild["DIALOG_GUILD_CLOSED"];
                    break;

                case GuildInviteResponse.ResponseStatus.ErrorInviterNotInGuild:
                case GuildInviteResponse.ResponseStatus.ErrorTargetNotInGuild:
                    errorText = StringTables.Guild["DIALOG_NOT_IN_GUILD"];
                    break;
                case GuildInviteResponse.ResponseStatus.ErrorTargetNoLair:
                    errorText = StringTables.Guild["DIALOG_INVITE_NO_LAIR"];
                    break;
                case GuildInviteResponse.ResponseStatus.ErrorTargetNotLinked:
                case GuildInviteResponse.ResponseStatus.ErrorInviterNotLinked:
                case GuildInviteResponse.ResponseStatus.ErrorInvalidThirdParty:
                    errorText = StringTables.Guild["DIALOG_USER_NOT_LINKED"];
                    break;

                default:
                    errorText = StringTables.Guild["DIALOG_GENERAL_GUILD_ERROR"];
                    break;
            }

            DialogWindow.ShowModal(StringTables.Guild["DIALOG_GUILD_ERROR_TITLE"], errorText,
                new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"],null));
        }
    }

    public void SocialController_OnFacebookFriendsRetreived()
    {
        PopulateFriends();
    }

    public void SocialController_OnFacebookFriendsFailed()
    {
    }
    
    /// <summary>
    /// The buttons are rebuilt whether or not login succeeded, and a failed login also shows an
    /// error dialog.
    /// </summary>
    public void SocialController_OnFacebookLogin(bool success)
    {
        SetupButtons();

        if (!success)
        {
            DialogWindow.ShowModal(StringTables.Guild["DIALOG_FACEBOOK_ERROR_TITLE"], StringTables.Guild["DIALOG_FACEBOOK_LOGIN_FAILED"],
                    new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"],null));
        }
    }

    public void SocialController_OnFacebookLoggedOut()
    {
        // After logout the Facebook button returns and the Facebook friends and header are
        // removed.
        SetupButtons();
        PopulateFriends();
    }

    string GetSocialPlatformName()
    {
        // Names the device's game platform: GameCircle on Amazon devices, Google Play Games
        // otherwise. It is used in button labels, headers and explanation texts.
        String displayName = SocialController.isDeviceAmazon() ? StringTables.Ui["SETTINGS_AMAZON_GAMECIRCLE"] : StringTables.Ui["SETTINGS_GOOGLE_PLAY_GAMES"];
        return displayName;
    }

    public void OnClaimFriendsTributeClicked()
    {
        // The request lists every friend marked as playing; the rewards below are granted locally,
        // based on m_qualifiedFriends.
        RequestDailyLoginRewards retrievalMsg = new RequestDailyLoginRewards();
        foreach (Friend friend in m_friends)
        {
            if ( friend.plays )
            {
                retrievalMsg.friends.Add(friend.userId);
            }
        }

        ClientNet.SendMessageToUEP(MessageType.MsgType_RequestDailyLoginRewards,retrievalMsg);

        // Recording the claim time before RefreshTribute turns the button into a disabled
        // countdown.
        GameManager.CurrentPlayer.last_daily_login_claimed_timestamp_ms = SyncClock.Current;

        uint gems = GameManager.CoreData.GetTributeGems(m_qualifiedFriends);
        uint dreadstones = GameManager.CoreData.GetTributeDreadstones(m_qualifiedFriends);

        GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Gems,gems, source: "daily_friend_tribute");
        GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Dreadstones,dreadstones, source: "daily_friend_tribute");
        
        // Paid when the current count beats the stored best. For example, with a best of 3 and 5
        // qualified friends the bonus is paid and the best becomes 5, so claiming again with 5
        // friends pays no bonus. Max with 0 keeps the uint cast from receiving a negative value.
        if (IsNewFriendBonusAvailable( m_qualifiedFriends ) )
        {
            GameManager.CurrentPlayer.highest_friend_count = (uint)Mathf.Max(m_qualifiedFriends, 0);
            GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Gems,GameManager.CoreData.more_friends_reward.gems, source: "new_friend_bonus");
            GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Dreadstones,GameManager.CoreData.more_friends_reward.dreadstone, source: "new_friend_bonus");

            // The bonus is added to the totals only so the claim message reports everything
            // granted.
            gems += GameManager.CoreData.more_friends_reward.gems;
            dreadstones += GameManager.CoreData.more_friends_reward.dreadstone;
        }

        // Runs after highest_friend_count is updated, so the refreshed tribute text no longer
        // shows the bonus.
        RefreshTribute();

        string currencyMessage = StringTables.Ui["TRIBUTE_CLAIMED", gems, dreadstones];

        CenterScreenMessage.QueueCenterMessage(currencyMessage);
    }

    /// <summary>
    /// True only when the count is strictly greater than the player's stored best friend count.
    /// </summary>
    public static bool IsNewFriendBonusAvailable(int numFriends)
    {
        return numFriends > GameManager.CurrentPlayer.highest_friend_count;
    }

    /// <summary>
    /// Shows the tribute amounts for the current qualified count. When the new-friend bonus
    /// applies, it appends the bonus text, and each amount gets a "+ bonus" suffix wrapped in NGUI
    /// colour markup, where [FFD700] opens a gold colour and [-] ends it.
    /// </summary>
    public void ShowFriendTributeText()
    {
        string tributeText = StringTables.Ui["TRIBUTE_ACTIVE_FRIEND_BONUS"];
        string gems = GameManager.CoreData.GetTributeGems(m_qualifiedFriends).ToString();
        string dreadstones = GameManager.CoreData.GetTributeDreadstones(m_qualifiedFriends).ToString();

        if ( IsNewFriendBonusAvailable(m_qualifiedFriends) )
        {
            string newFriendText = StringTables.Ui["TRIBUTE_NEW_FRIEND_BONUS"];

            tributeText += " " + newFriendText;
            gems += " [FFD700]+ " + GameManager.CoreData.more_friends_reward.gems + "[-]";
            dreadstones += " [FFD700]+ " + GameManager.CoreData.more_friends_reward.dreadstone + "[-]";
        }

        TributeLabel.text = tributeText;
        TributeGemLabel.text = gems;
        TributeDreadstoneLabel.text = dreadstones;
    }

    /// <summary>
    /// One entry in m_friends, built in PopulateFriends from either a platform profile or a
    /// Facebook friend; userId and socialPlatfrom together identify the friend in invites, raids
    /// and visits.
    /// </summary>
    class Friend
    {
        public string userId = string.Empty;
        public string displayName = string.Empty;
        public GuildInviteRequest.ThirdParty socialPlatfrom;
        public int elo;
        public bool plays;
    }
}
