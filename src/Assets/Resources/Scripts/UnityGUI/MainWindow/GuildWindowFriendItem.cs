/*
 * A friend-list row that opens and closes a strip of action buttons (invite, visit, test,
 * challenge) when clicked, and hands each button press to a callback set by the caller, along with
 * this row's FriendIndex. ShowButtons picks the buttons from the player's guild rank, a system
 * switch and ShowChallenge. It lays them out leftward from ButtonsShadowPosition and sizes a
 * shadow backdrop to cover them. OnClick, ShowButtons and HideButtons all read the shadow's active
 * state as the record of whether the strip is open.
 */
using System;
using dkprotocol;
using dkprotoserialize;
using UnityEngine;

public class GuildWindowFriendItem : MonoBehaviour
{
    public UILabel DisplayName = null;
    public UIDragPanelContents DragPanelContents = null;
    public GameObject InviteButton = null;
    public UIDragPanelContents InviteDragPanelContents;
    public UIDragPanelContents VisitDragPanelContents;
    public GameObject VisitButton = null;
    public UIDragPanelContents TestDragPanelContents;
    public GameObject TestButton = null;
    public UIDragPanelContents ChallengeDragPanelContents;
    public GameObject ChallengeButton = null;
    public GameObject ButtonsShadow = null;
    public Transform ItemButton = null;
    public UISprite BackgroundSprite = null;
    public Color Tint;
    public Color TintNoPlay;
    public GuildInviteRequest.ThirdParty Service = GuildInviteRequest.ThirdParty.FACEBOOK;
    public bool ShowChallenge = false;
    /// <summary>
    /// Passed back unchanged in every callback so the listener can tell which friend this row
    /// stands for.
    /// </summary>
    public int FriendIndex = 0;
	
    public Vector3 ButtonExpandedScale;
    public Vector3 ButtonCollapsedScale;
    public Vector3 ButtonsShadowPosition = Vector3.zero;
    public Vector3 ButtonsShadowScale;
    public Vector2 ButtonScale = Vector2.zero;
    public Vector2 ButtonSpacing = Vector2.zero;

    public System.Action<GuildWindowFriendItem, int> OnInviteButtonClick;
    public System.Action<GuildWindowFriendItem, int> OnTestButtonClick;
    public System.Action<GuildWindowFriendItem, int> OnVisitButtonClick;
    public System.Action<GuildWindowFriendItem, int> OnChallengeButtonClick;
    public System.Action<GuildWindowFriendItem, int> OnButtonsShown;
    public System.Action<GuildWindowFriendItem, int> OnButtonsHidden;
	
    /// <summary>
    /// Clears the four click callbacks so this destroyed row stops referencing its listeners.
    /// </summary>
    private void OnDestroy()
    {
        OnInviteButtonClick = null;
        OnTestButtonClick = null;
        OnVisitButtonClick = null;
        OnChallengeButtonClick = null;
    }
	
    /// <summary>
    /// Toggles based on the shadow's active state alone, so the shadow must stay in step with the
    /// buttons.
    /// </summary>
    public void OnClick()
    {
        if (AreButtonsShowing())
        {
            HideButtons();
        }
        else
        {
            ShowButtons();
        }
    }

    /// <summary>
    /// Each click handler does nothing when no callback has been assigned.
    /// </summary>
    public void OnClickInvite()
    {
        if (OnInviteButtonClick != null)
        {
            OnInviteButtonClick(this, FriendIndex);
        }
    }

    public void OnClickTest()
    {
        if (OnTestButtonClick != null)
        {
            OnTestButtonClick(this, FriendIndex);
        }
    }

    public void OnClickVisit()
    {
        if (OnVisitButtonClick != null)
        {
            OnVisitButtonClick(this, FriendIndex);
        }
    }
	
    public void OnClickChallenge()
    {
        if (OnChallengeButtonClick != null)
        {
            OnChallengeButtonClick(this, FriendIndex);
        }
    }

    /// <summary>
    /// Turns off every button and the shadow, whichever ones were shown, then restores the
    /// collapsed scale before notifying.
    /// </summary>
    public void HideButtons()
    {
        InviteButton.SetActive(false);
        VisitButton.SetActive(false);
        TestButton.SetActive(false);
        ChallengeButton.SetActive(false);
        ButtonsShadow.SetActive(false);
		
        ItemButton.transform.localScale = ButtonCollapsedScale;
		
        if (OnButtonsHidden != null)
        {
            OnButtonsHidden(this, FriendIndex);
        }
    }

    public void ShowButtons()
    {
        // Test and visit start on; invite appears only for a guild member whose rank is
        // RANK_LEADER or RANK_HERMANO_MAYOR.
        bool showInvite = false;
        bool showTest = true;
        bool showVisit = true;
        if (GameManager.GuildData.IsInGuild())
        {
            if (GameManager.GuildData.thisPlayer.rank == GuildPlayerRecord.GuildPlayerRank.RANK_LEADER
                || GameManager.GuildData.thisPlayer.rank == GuildPlayerRecord.GuildPlayerRank.RANK_HERMANO_MAYOR)
            {
                showInvite = true;
            }
        }
        // check if visit dungeons enabled;
        showVisit &= DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.VISIT_DUNGEON);

        // Challenge mode hides the other three buttons and shows only the challenge button.
        if (ShowChallenge)
        {
            showInvite = false;
            showTest = false;
            showVisit = false;
        }

        // The lambdas capture this counter; it is bumped before each position is computed, so the
        // nth shown button sits at x = shadowX - scale*(n-1) - scale/2 - spacing*n. With shadowX
        // 0, scale 40 and spacing 10, the first lands at -30 and the second at -80.
        int numberOfButtons = 0;
        Func<Vector3> calcButtonPosition = () =>
        {
            Vector3 position = new Vector3(ButtonsShadowPosition.x,
                                           ButtonSpacing.y,
                                           0.0f);

            position.x -= (ButtonScale.x * (numberOfButtons - 1));
            position.x -= ButtonScale.x / 2.0f;
            position.x -= ButtonSpacing.x * numberOfButtons;

            return position;
        };
        // Hidden buttons take no slot, so the shown ones pack without gaps, the first shown
        // (invite, then visit, test, challenge) being rightmost.
        Action<GameObject, bool> setButtonEnabled = (button, show) =>
                                                    {
                                                        if (show)
                                                        {
                                                            numberOfButtons++;
                                                            button.transform.localPosition = calcButtonPosition();
                                                        }
                                                        button.SetActive(show);
                                                    };
        setButtonEnabled(InviteButton, showInvite);
        setButtonEnabled(VisitButton, showVisit);
        setButtonEnabled(TestButton, showTest);
        setButtonEnabled(ChallengeButton, ShowChallenge);

        // With no buttons to show, the row collapses and the shadow stays off, so
        // AreButtonsShowing reports false.
        if (numberOfButtons > 0)
        {
            ItemButton.transform.localScale = ButtonExpandedScale;
            ButtonsShadow.SetActive(true);

            Vector3 shadowScale = new Vector3(ButtonsShadowScale.x,
                                              ButtonsShadowScale.y,
                                              ButtonsShadowScale.z);
            // Width covers the buttons, one spacing between each pair and a spacing margin at each
            // end: two buttons of 40 with spacing 10 give 10 + 20 + 80 = 110.
            shadowScale.x = ((numberOfButtons - 1) * ButtonSpacing.x) +
                             (2.0f * ButtonSpacing.x) +
                             (numberOfButtons * ButtonScale.x);
            ButtonsShadow.transform.localScale = shadowScale;

            Vector3 shadowPos = new Vector3(ButtonsShadowPosition.x,
                                            ButtonsShadowPosition.y,
                                            ButtonsShadowPosition.z);
            // Moving left by the full width lines the shadow up with the buttons, which also
            // extend leftward from ButtonsShadowPosition.x.
            shadowPos.x -= shadowScale.x;
            ButtonsShadow.transform.localPosition = shadowPos;
        }
        else
        {
            ItemButton.transform.localScale = ButtonCollapsedScale;
            ButtonsShadow.SetActive(false);
        }

        // Fires even when no buttons ended up visible.
        if (OnButtonsShown != null)
        {
            OnButtonsShown(this, FriendIndex);
        }
    }
	
    /// <summary>
    /// The shadow is on exactly when ShowButtons placed at least one button.
    /// </summary>
    public bool AreButtonsShowing()
    {
        return ButtonsShadow.activeSelf;
    }
}
