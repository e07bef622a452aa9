/*
 * Drives a full-screen guild window made of several views, selector buttons and two dialogs, all
 * fed by guild data and GuildController events. SetGuild stores the data, recomputes the button
 * states, fires the static change callbacks and refreshes the active view. ShowView hides the old
 * view and shows and refreshes the new one, so at most one view is active. Selector clicks go
 * through SelectorClicked, which stops disabled buttons with an explanatory modal. When the guild
 * system switch is off, the window hides its views and buttons and shows a status message instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using dkprotocol;

public class GuildWindow : FullScreenUIWindow
{
    #region member variables

    public GuildWindowRosterView RosterView;
    public GuildWindowPerksView PerksView;
    public GuildWindowSearchView SearchView;
    public GuildWindowChatView ChatView;
    public GuildWindowSettingsView SettingsView;
    public GuildWindowNotificationsView NotificationsView;
    public GuildWindowAchievementsView AchievementsView;
    public GuildWindowCreateDialog CreateDialog;
    public GuildWindowDonateTroopsDialog DonateTroopsDialog;
    public List<GuildWindowSelectorButton> SelectorButtons;
    public UIGrid SelectorButtonGrid;
    public Color SelectorActiveColor;
    public Color SelectorInactiveColor;
    public Color SelectorDisabledColor;
    public UISprite SelectorButtonBackground;
    public UISprite Background;
    public UILabel SearchInputLabel;
    public UILabel StartGuildLabel;
    public UILabel WindowTitle;
    public UILabel CenterTextLabel;
        
    /// <summary>
    /// Static listeners receive the total gold donated, the cumulative gold needed for the next
    /// perk level, and a plain guild-changed signal. SetGuild fires them, and the donate-gold
    /// response handler fires the first two.
    /// </summary>
    public static Action<uint> GuildGoldDonatedChanged;
    public static Action<uint> GuildPerksUnlockedChanged;
    public static Action GuildChanged;

    public enum SelectorButtonType
    {
        ROSTER,
        SEARCH,
        CHAT,
        SETTINGS,
        NOTIFICATIONS,
        DONATE_TROOPS,
        ACHIEVEMENTS,
        PERKS
    }

    public UIShrinkKeepingRatio Shrink;
    /// <summary>
    /// When true, the next Update sets the scale to 1, forces one recalculation of the shrink
    /// component, then clears the flag.
    /// </summary>
    public bool UpdateNow = true;

    GuildData m_data;
    IGuildWindowView m_activeView;
    /// <summary>
    /// The button type SetUpSelector treats as selected. It starts as SEARCH and only
    /// HighlightSelectorButton changes it.
    /// </summary>
    SelectorButtonType m_selected = SelectorButtonType.SEARCH;

    #endregion

    public GuildData Guild
    {
        get { return m_data; }
        // Assigning runs SetGuild, so it also updates the buttons, fires the callbacks and
        // refreshes the active view.
        set { SetGuild(value); }
    }

    protected override void DoStart() 
    {              
        // Subscriptions are added only if guilds are enabled at start. DoDestroy removes them
        // either way, and removing a delegate that was never added does nothing.
        if (DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.GUILDS))
        {
            RegisterForEvents(true);
        }

        // For Chinese system language, the search input label moves right by 50 units and the
        // start-guild label by 30.
        if (Application.systemLanguage == SystemLanguage.Chinese)
        {
            SearchInputLabel.transform.localPosition = new Vector3(SearchInputLabel.transform.localPosition.x + 50, SearchInputLabel.transform.localPosition.y, SearchInputLabel.transform.localPosition.z);
            StartGuildLabel.transform.localPosition = new Vector3(StartGuildLabel.transform.localPosition.x + 30, StartGuildLabel.transform.localPosition.y, StartGuildLabel.transform.localPosition.z);
        }
    }

    protected override void DoEnable()
    {
        // With guilds disabled, the window shows only the status message, but guild updates still
        // start before returning.
        if (CheckDisableGuildWindow())
        {
            GuildController.Instance.StartGuildUpdate();
            return;
        }

        CenterTextLabel.gameObject.SetActive(false);
        WindowTitle.gameObject.SetActive(true);

        // Data is taken from GameManager.GuildData only when none is stored; later updates come
        // through GuildDataReceived.
        if (m_data == null)
        {
            SetGuild(GameManager.GuildData);
        }

        // The active view is null on the first enable and after DoDisable, which calls
        // ShowView(null). In that case members get the roster and everyone else gets search.
        if (m_activeView == null)
        {
            // initial population
            if (GameManager.GuildData.IsInGuild())
            {
                SwitchView(SelectorButtonType.ROSTER);
            }
            else
            {
                SwitchView(SelectorButtonType.SEARCH);
            }

            // Runs after SwitchView, which updates each button through HighlightSelectorButton, so
            // that the grid is also recentered for the visible buttons.
            UpdateButtonVisiblity(GameManager.GuildData);
        }
        else
        {
            // populate
            ShowView(m_activeView);
        }

        // Guild updates run while the window is enabled; DoDisable stops them.
        GuildController.Instance.StartGuildUpdate();
    }

    protected override void DoDestroy()
    {
        RegisterForEvents(false);
    }

    protected override void DoDisable() 
    {
        if (GuildController.Instance != null)
        {
            GuildController.Instance.StopGuildUpdate();
        }
        // Hides the active view and clears it, so the next enable picks a view again.
        ShowView(null);
    }

    void Update()
    {
        if (UpdateNow)
        {
            // Testing ScreenSizeManager hack
            gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            Shrink.UpdateNow = true;
            Shrink.Update();
            UpdateNow = false;
        }
    }

    /// <summary>
    /// After a join, the create dialog is hidden and its close handler runs directly, which
    /// unsubscribes it and brings the search box back.
    /// </summary>
    void OnGuildJoined()
    {
        CreateDialog.gameObject.SetActive(false);
        CreateDialog_OnCreateDialogClosed();
    }

    public void ShowCreateGuildDialog()
    {
        // Opening the create dialog is refused while a join request is pending.
        if (SearchView.IsWaitingForJoinResponse)
        {
            // Disable creating a guild when waiting for a response to joining
            return;
        }

        SearchView.SearchBox.gameObject.SetActive(false);
        CreateDialog.gameObject.SetActive(true);
        // Added on each open; the handler removes itself when it runs.
        CreateDialog.OnCreateDialogClosed += CreateDialog_OnCreateDialogClosed;
    }

    public void CreateDialog_OnCreateDialogClosed()
    {
        CreateDialog.OnCreateDialogClosed -= CreateDialog_OnCreateDialogClosed;
        SearchView.SearchBox.gameObject.SetActive(true);
    }

    public void ShowLeaveGuildDialog()
    {
        // Confirming sends the quit request; a successful reply arrives through
        // GuildPlayerQuitResponse, which switches to search.
        DialogWindow.ShowModal(
            StringTables.Guild["LEAVE_GUILD_DIALOG_TITLE"], 
            StringTables.Guild.GetValue("LEAVE_GUILD_DIALOG_TEXT", GameManager.GuildData.guildName),
            new DialogWindow.DialogButtonParams(StringTables.Guild["LEAVE_GUILD_DIALOG_CONFIRM"], GuildController.SendGuildPlayerQuitRequest, DialogWindow.YesButtonColor), 
            new DialogWindow.DialogButtonParams(StringTables.Guild["LEAVE_GUILD_DIALOG_CANCEL"], null, DialogWindow.NoButtonColor),
            false);
    }

    public void ShowPerksView()
    {
        // Calls ShowView directly, so no selector button gets highlighted for perks.
        ShowView(PerksView);

        AudioController.PostEvent(AudioController.Voice.GuildPerks);
    }

    public void HidePerksView()
    {
        SwitchView(SelectorButtonType.ROSTER);
    }

    public void HideButtons()
    {
        for (int i = 0; i < SelectorButtons.Count; ++i)
        {
            SelectorButtons[i].gameObject.SetActive(false);
        }
        SelectorButtonBackground.gameObject.SetActive(false);
    }

    public void ShowButtons()
    {
        for (int i = 0; i < SelectorButtons.Count; ++i)
        {
            SelectorButtons[i].gameObject.SetActive(true);
        }
        SelectorButtonBackground.gameObject.SetActive(true);
    }

    /// <summary>
    /// Any type without its own case, including SEARCH and DONATE_TROOPS, maps to the search view.
    /// </summary>
    public void SwitchView(SelectorButtonType viewToShow)
    {
        IGuildWindowView view = null;
        switch (viewToShow)
        {
            case SelectorButtonType.CHAT:
                view = ChatView;
                break;

            case SelectorButtonType.NOTIFICATIONS:
                view = NotificationsView;
                break;

            case SelectorButtonType.ROSTER:
                view = RosterView;
                break;

            case SelectorButtonType.SETTINGS:
                view = SettingsView;
                break;

            case SelectorButtonType.PERKS:
                view = PerksView;
                break;

            case SelectorButtonType.ACHIEVEMENTS:
                view = AchievementsView;
                break;

            default:
                view = SearchView;
                break;
        }
        ShowView(view);

        // Highlight correct button
        for (int i = 0; i < SelectorButtons.Count; ++i)
        {
            // Highlights the first button with this type; if no button matches, m_selected and the
            // button states stay as they were.
            if (SelectorButtons[i].ButtonType == viewToShow)
            {
                HighlightSelectorButton(SelectorButtons[i].gameObject);
                break;
            }
        }
    }

    #region event handlers

    void GuildController_GuildDataReceived(GuildData data)
    {
        SetGuild(data);
    }

    void GuildController_GuildSearchResultReceived(GuildSearchResponse.ResponseStatus responseStatus, List<GuildSearchData> searchResults)
    {
        // The response status is ignored; the results are passed on whatever the status.
        SearchView.SetSearchResults(searchResults);
    }

    void GuildController_GuildCreated(CreateGuildResponse msg)
    {
        // Only a successful creation switches to the roster, but the search view's response label
        // is turned off in every case.
        if (msg.status == CreateGuildResponse.ResponseStatus.OK)
        {
            SwitchView(SelectorButtonType.ROSTER);
        }
        
        SearchView.DisableResponseLabel();
    }

    void GuildController_GuildPlayerQuitResponse(GuildPlayerQuitResponse.ResponseStatus msg)
    {
        if (msg == GuildPlayerQuitResponse.ResponseStatus.OK)
        {
            SwitchView(SelectorButtonType.SEARCH);
        }
    }

    void GuildController_GuildChatResponsetReceived(GuildChatResponse guildChatResponse)
    {
        ChatView.HandleGuildChatResponse(guildChatResponse);
    }

    void GuildController_GuildDonateGoldResponseReceived(GuildDonateGoldResponse donateGoldResponse)
    {
        // Refreshes perks with the stored data even when perks is not the active view. Listeners
        // then get the total from the response and the next-perk threshold for the current perk
        // level.
        PerksView.Refresh(m_data);

        if (GuildGoldDonatedChanged != null)
        {
            GuildGoldDonatedChanged(donateGoldResponse.total_gold_donated);
        }
        if (GuildPerksUnlockedChanged != null)
        {
            GuildPerksUnlockedChanged(GameManager.CoreData.GuildPerks.GetCumulativeGoldToUnlockNext(GameManager.CoreData.GuildPerks.GuildPerksLevel));
        }
    }

    #endregion

    #region click handlers

    private void CloseButtonClicked()
    {
        BackKeyController.GoBack();
    }

    /// <summary>
    /// Handle clicking a button on the roster selector
    /// </summary>
    /// <param name="selector"></param>
    /// <returns>true if the selector is clickable</returns>
    private bool SelectorClicked(GameObject selector)
    {
        // Buttons without the selector component skip the disabled check. For a disabled button,
        // the modal depends on membership and button type (settings, chat or any other); the
        // method returns false without highlighting.
        GuildWindowSelectorButton rs = selector.GetComponent<GuildWindowSelectorButton>();
        if (rs != null && rs.disabled)
        {
            if(m_data.IsInGuild() && rs.ButtonType == SelectorButtonType.SETTINGS)
            {
                DialogWindow.ShowModal(
                StringTables.Guild["GUILD_TITLE"], 
                StringTables.Guild.GetValue("SETTINGS_TAPPED_NOT_LEADER", GameManager.GuildData.guildName),
                new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], null), 
                false,
                null,
                false);
            }
            else if (m_data.IsInGuild() && rs.ButtonType == SelectorButtonType.CHAT)
            {
                DialogWindow.ShowModal(
                StringTables.Guild["GUILD_TITLE"], 
                StringTables.Guild.GetValue("DIALOG_CHAT_UNAVAILABLE", GameManager.GuildData.guildName),
                new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], null), 
                false,
                null,
                false);
            }
            else
            {
                DialogWindow.ShowModal(
                    StringTables.Guild["GUILD_TITLE"], 
                    StringTables.Guild.GetValue("BUTTON_TAPPED_NOT_IN_GUILD", GameManager.GuildData.guildName),
                    new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], null), 
                    false,
                    null,
                    false);
            }
            return false;
        }

        // An enabled button becomes the selected one, and true tells the caller to show its view.
        HighlightSelectorButton(selector);

        return true;
    }

    private void RosterSelectorClicked(GameObject selector)
    {
        if (SelectorClicked(selector))
        {
            ShowView(RosterView);
            if (m_data.IsInGuild())
            {
                AudioController.PostEvent(AudioController.Voice.GuildRoster);
            }
        }
    }

    private void ChatSelectorClicked(GameObject selector)
    {
        if (SelectorClicked(selector))
        {
            ShowView(ChatView);
        }
    }

    private void SearchSelectorClicked(GameObject selector)
    {
        if (SelectorClicked(selector))
        {
            ShowView(SearchView);
            AudioController.PostEvent(AudioController.Voice.GuildSearch);
        }
    }

    private void MessagesSelectorClicked(GameObject selector)
    {
        if (SelectorClicked(selector))
        {
            ShowView(NotificationsView);
        }
    }

    private void SettingsSelectorClicked(GameObject selector)
    {
        if (SelectorClicked(selector))
        {
            ShowView(SettingsView);
        }
    }

    private void AcheivementsSelectorClicked(GameObject selector)
    {
        if (SelectorClicked(selector))
        {
            ShowView(AchievementsView);
            AudioController.PostEvent(AudioController.Voice.GuildAchieve);
        }
    }

    private void DonateTroopsSelectorClicked(GameObject selector)
    {
        // Bypasses SelectorClicked: membership is checked here and the donate button is never
        // highlighted.
        if (!m_data.IsInGuild())
        {
            DialogWindow.ShowModal(
                    StringTables.Guild["GUILD_TITLE"], 
                    StringTables.Guild.GetValue("BUTTON_TAPPED_NOT_IN_GUILD", GameManager.GuildData.guildName),
                    new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], null), 
                    false,
                    null,
                    false);
            return;
        }
        DonateTroopsDialog.ShowDialog();
    }

    #endregion

    /// <summary>
    /// Shows/hides the selector buttons and centers the enabled buttons appropriately
    /// based on if the player is in a guild or not
    /// </summary>
    /// <param name="data"></param>
    public void UpdateButtonVisiblity(GuildData data)
    {
        // Counts buttons still active after setup and centers the grid for that number; for
        // example, 5 of 8 active centers five.
        int numberEnabled = 0;
        
        for (int i = 0; i < SelectorButtons.Count; ++i)
        {
            SetUpSelector(data, SelectorButtons[i]);
            numberEnabled += SelectorButtons[i].gameObject.activeInHierarchy ? 1 : 0;
        }

        DkUtil.CenterGridHorizontally(SelectorButtonGrid, numberEnabled);
    }

    public void SetGuild(GuildData data)
    {
        m_data = data;

        UpdateButtonVisiblity(m_data);

        // Callbacks fire on every call, even when the data has not changed.
        if (GuildGoldDonatedChanged != null)
        {
            GuildGoldDonatedChanged(m_data.goldDonated);
        }
        if (GuildPerksUnlockedChanged != null)
        {
            GuildPerksUnlockedChanged(GameManager.CoreData.GuildPerks.GetCumulativeGoldToUnlockNext(GameManager.CoreData.GuildPerks.GuildPerksLevel));
        }
        if (GuildChanged != null)
        {
            GuildChanged();
        }

        // Populate Active view
        if (m_activeView != null)
        {
            m_activeView.Refresh(data);
        }
    }

    public void SetUpSelector(GuildData data, GuildWindowSelectorButton selector)
    {
        // The selected button is always enabled with the active color, whatever the membership;
        // the other branches apply only to unselected buttons.
        if (m_selected == selector.ButtonType)
        {
            selector.disabled = false;
            selector.BorderColor = SelectorActiveColor;
        }
        else if (data.IsInGuild())
        {
            if (selector.ButtonType == SelectorButtonType.SETTINGS)
            {
                // For members, settings is visible only to the leader.
                selector.gameObject.SetActive(data.thisPlayer.rank == GuildPlayerRecord.GuildPlayerRank.RANK_LEADER);
                selector.BorderColor = SelectorInactiveColor;
                selector.disabled = false;
            }
            else if (selector.ButtonType == SelectorButtonType.CHAT)
            {
                // Chat greys out when disabled globally. Otherwise it gets the badge if chat is
                // badged, and an existing badge is not hidden here.
                if (GuildController.DisableGuildChat)
                {
                    selector.BorderColor = SelectorDisabledColor;
                    selector.disabled = true;
                }
                else
                {                    
                    selector.BorderColor = SelectorInactiveColor;
                    selector.disabled = false;
                    if (GuildController.IsChatBadged())
                    {
                        selector.ShowBadge();
                    }
                }                
            }
            else
            {
                selector.BorderColor = SelectorInactiveColor;
                selector.disabled = false;
            }
        }
        else if (selector.ButtonType == SelectorButtonType.SEARCH || selector.ButtonType == SelectorButtonType.NOTIFICATIONS)
        {
            selector.BorderColor = SelectorInactiveColor;
            selector.disabled = false;
        }
        else if (selector.ButtonType == SelectorButtonType.SETTINGS)
        {
            selector.gameObject.SetActive(false);
        }
        else
        {
            selector.BorderColor = SelectorDisabledColor;
            selector.disabled = true;
            selector.HideBadge();
        }
    }

    public bool CheckDisableGuildWindow()
    {
        if (!DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.GUILDS))
        {
            DisableGuildWindow();
            return true;
        }
        return false;
    }

    #region private methods

    private void HighlightSelectorButton(GameObject selectorObject)
    {
        // Objects without the component are ignored. Otherwise the badge is cleared and every
        // button is set up again from GameManager.GuildData, without recentering the grid.
        GuildWindowSelectorButton gwsb = selectorObject.GetComponent<GuildWindowSelectorButton>();
        if (gwsb == null)
        {
            return;
        }
        gwsb.HideBadge();

        m_selected = gwsb.ButtonType;

        // Update Selector Buttons
        for (int i = 0; i < SelectorButtons.Count; ++i)
        {
            SetUpSelector(GameManager.GuildData, SelectorButtons[i]);
        }
    }

    /// <summary>
    /// Hides the seven views, the selector buttons and the title; the selector background and the
    /// dialogs are left untouched.
    /// </summary>
    private void DisableGuildWindow()
    {
        RosterView.Hide();
        SearchView.Hide();
        ChatView.Hide();
        SettingsView.Hide();
        PerksView.Hide();
        AchievementsView.Hide();
        NotificationsView.Hide();

        for (int i = 0; i < SelectorButtons.Count; ++i)
        {
            SelectorButtons[i].gameObject.SetActive(false);
        }

        WindowTitle.gameObject.SetActive(false);

        // The message follows the guild switch status from the manifest; any unlisted status uses
        // the unavailable title.
        switch (LoginController.CompletedManifest.server_switches[ManifestData.SystemSwitchType.GUILDS])
        {
            case ManifestData.SystemSwitchStatus.UNAVAILABLE:
                CenterTextLabel.text = StringTables.Guild["GUILDS_UNAVAILABLE_TITLE"];
                break;
            case ManifestData.SystemSwitchStatus.MAINTENANCE:
                CenterTextLabel.text = StringTables.Guild["DIALOG_MAITENANCE"];
                break;
            case ManifestData.SystemSwitchStatus.APP_RESTART_REQUIRED:
                CenterTextLabel.text = StringTables.Guild["DIALOG_RESTART"];
                break;
            case ManifestData.SystemSwitchStatus.APP_UPDATE_REQUIRED:
                CenterTextLabel.text = StringTables.Guild["DIALOG_UPDATE"];
                break;
            default:
                CenterTextLabel.text = StringTables.Guild["GUILDS_UNAVAILABLE_TITLE"];
                break;
        }
        CenterTextLabel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Handles the search view's join event and six GuildController events; the removal branch
    /// mirrors the additions exactly.
    /// </summary>
    private void RegisterForEvents(bool register)
    {
        if (register)
        {
            SearchView.OnGuildJoined += OnGuildJoined;

            GuildController.GuildDataReceived += GuildController_GuildDataReceived;
            GuildController.GuildSearchResultReceived += GuildController_GuildSearchResultReceived;
            GuildController.GuildChatResponseReceived += GuildController_GuildChatResponsetReceived;
            GuildController.GuildCreated += GuildController_GuildCreated;
            GuildController.GuildPlayerQuitResponse += GuildController_GuildPlayerQuitResponse;
            GuildController.GuildDonateGoldResponseReceived += GuildController_GuildDonateGoldResponseReceived;
        }
        else
        {
            SearchView.OnGuildJoined -= OnGuildJoined;

            GuildController.GuildDataReceived -= GuildController_GuildDataReceived;
            GuildController.GuildSearchResultReceived -= GuildController_GuildSearchResultReceived;
            GuildController.GuildChatResponseReceived -= GuildController_GuildChatResponsetReceived;
            GuildController.GuildCreated -= GuildController_GuildCreated;
            GuildController.GuildPlayerQuitResponse -= GuildController_GuildPlayerQuitResponse;
            GuildController.GuildDonateGoldResponseReceived -= GuildController_GuildDonateGoldResponseReceived;
        }
    }

    /// <summary>
    /// Refresh is skipped while no data is stored. The background is switched on whenever a view is
    /// shown and never switched off here.
    /// </summary>
    private void ShowView(IGuildWindowView view)
    {
        if (m_activeView != null)
        {
            m_activeView.Hide();
        }

        m_activeView = view;
        if (m_activeView != null)
        {
            m_activeView.Show();

            if (m_data != null)
            {
                m_activeView.Refresh(m_data);
            }
            Background.gameObject.SetActive(true);
        }
    }

    #endregion
}
