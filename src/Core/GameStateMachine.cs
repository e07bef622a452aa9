using System.Collections;
using UnityEngine;
using dkprotocol;

public interface IGameState
{
    void OnStateBegin();
    void OnStateEnd();
    void OnDisconnect();
    void OnLoadStateView();
}

// The game's mode (login, build, raid, replay ...): setting GameState ends the old state and begins the new one.
public static class GameStateMachine
{
    private static IGameState s_state;

    public static IGameState GameState
    {
        get { return s_state; }
        set
        {
            IGameState previous = s_state;
            if (previous != null) previous.OnStateEnd();
            s_state = value;
            if (value != null)
            {
                value.OnStateBegin();
                if (s_state == value) value.OnLoadStateView();
            }
        }
    }

    public static void OnDisconnect()
    {
        if (s_state != null) s_state.OnDisconnect();
    }
}

// Logs in: loads strings and audio, asks the server for the manifest, CoreData and the player, then enters build mode.
// A device that has not seen the end-user licence agreement shows it first; the login goes on once it is accepted.
public class LoginState : IGameState
{
    private readonly bool m_relogin;

    public LoginState(bool relogin)
    {
        m_relogin = relogin;
    }

    public bool IsRelogin { get { return m_relogin; } }

    // The device's login id, made once and kept in PlayerPrefs.
    private static string DeviceId
    {
        get
        {
            string id = PlayerPrefs.GetString("device_login_id", string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                id = System.Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString("device_login_id", id);
                PlayerPrefs.Save();
            }
            return id;
        }
    }

    public void OnStateBegin()
    {
        if (!StringTables.IsInitialized) StringTables.LoadTables();
        if (!LoginController.s_loadedAudioBanks)
        {
            AudioController.LoadAudioBanks();
            LoginController.s_loadedAudioBanks = true;
        }
        ClientNet.OnPlayerReceived += OnPlayerReceived;
        if (PlayerPrefs.HasKey("saw_eula")) ClientNet.Login(DeviceId);
        else ShowEula();
    }

    // Closing it without accepting brings it back.
    private void ShowEula()
    {
        DialogWindow.QueueModal(StringTables.Ui["EULA_TITLE"], StringTables.Ui["EULA_TEXT"],
            new DialogWindow.DialogButtonParams(StringTables.Ui["EULA_ACCEPT"], AcceptEula), null, null, false, ShowEula);
    }

    private void AcceptEula()
    {
        PlayerPrefs.SetInt("saw_eula", 1);
        PlayerPrefs.Save();
        ClientNet.Login(DeviceId);
    }

    public void OnStateEnd()
    {
        ClientNet.OnPlayerReceived -= OnPlayerReceived;
    }

    public void OnDisconnect()
    {
        Debug.LogWarning("LoginState: disconnected while logging in");
    }

    public void OnLoadStateView()
    {
        LoadingScreen.SetState(LoadingScreen.State.LoadingBuild);
    }

    private void OnPlayerReceived(PlayerData player)
    {
        GameManager.CurrentPlayer = player;
        GameStateMachine.GameState = new BuildModeState();
    }
}

// Home: the player's own dungeon.
public class BuildModeState : IGameState
{
    public void OnStateBegin()
    {
        GameManager.PvpPlayer = null;
        if (GameManager.CurrentPlayer != null) GameManager.DungeonData = GameManager.CurrentPlayer.Dungeon;
    }

    public void OnStateEnd()
    {
        BuildUIController.HideUnitInfo();
        BuildUIController.HideDigInfo();
        BuildUIController.CloseOpenWindowOnLeave();
    }

    public void OnDisconnect()
    {
        GameStateMachine.GameState = new LoginState(true);
    }

    public void OnLoadStateView()
    {
        DungeonScene.Build();
        LoadingScreen.SetState(LoadingScreen.State.Null);
        BuildUIController.Instance.StartCoroutine(QueueHomePopups());
    }

    // The home's pop-ups queue the frame after it has loaded, behind the news the login brought.
    private static IEnumerator QueueHomePopups()
    {
        yield return null;
        ReplayDialogWindow.TryShow();
    }
}

// Fetches the player again after a raid, then returns home.
public class SyncState : IGameState
{
    public enum SyncType { Build_Mode }

    private readonly SyncType m_type;
    private readonly bool m_resupplied;
    private readonly bool m_purchasePremium;

    public SyncState(SyncType type, bool resupplied, bool purchasePremium)
    {
        m_type = type;
        m_resupplied = resupplied;
        m_purchasePremium = purchasePremium;
    }

    public void OnStateBegin()
    {
        ClientNet.OnPlayerReceived += OnPlayerReceived;
        ClientNet.RequestPlayer(m_resupplied, m_purchasePremium);
    }

    public void OnStateEnd()
    {
        ClientNet.OnPlayerReceived -= OnPlayerReceived;
    }

    public void OnDisconnect()
    {
        GameStateMachine.GameState = new LoginState(true);
    }

    public void OnLoadStateView()
    {
        LoadingScreen.SetState(LoadingScreen.State.LoadingBuild);
    }

    private void OnPlayerReceived(PlayerData player)
    {
        GameManager.CurrentPlayer = player;
        if (m_type == SyncType.Build_Mode) GameStateMachine.GameState = new BuildModeState();
    }
}

// Attacking another player's (or a PvE) dungeon. GameManager.DungeonData stays the player's own (the matchmaking
// cost goes by its heart); the raid's scene lays out the opponent's (PvpDungeonData).
public class PvpRaidState : IGameState
{
    public void OnStateBegin()
    {
        // the enemy's meters count down from what the opponent holds as the raid begins
        if (GameManager.PvpPlayer != null) GameManager.PvpPlayer.SetMaxResourcesToCurrent(0);
    }

    public void OnStateEnd()
    {
        GameManager.DungeonData = GameManager.CurrentPlayer != null ? GameManager.CurrentPlayer.Dungeon : null;
    }

    public void OnDisconnect()
    {
        GameStateMachine.GameState = new LoginState(true);
    }

    public void OnLoadStateView()
    {
        LoadingScreen.SetState(LoadingScreen.State.LoadingRaid);
    }
}

// The scoreboard after a raid, before the sync back home.
public class PvpScoreboardState : IGameState
{
    public void OnStateBegin()
    {
        TurnController turns = Object.FindObjectOfType(typeof(TurnController)) as TurnController;
        if (turns != null) turns.Paused = true;
    }

    public void OnStateEnd()
    {
        GameManager.DungeonData = GameManager.CurrentPlayer != null ? GameManager.CurrentPlayer.Dungeon : null;
    }

    public void OnDisconnect()
    {
        GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
    }

    public void OnLoadStateView()
    {
        LoadingScreen.SetState(LoadingScreen.State.Null);
    }
}

// Visiting a friend's dungeon from the friends list: the friend's dungeon shows in place of the home one, to look at
// only, without the home HUD and window; the back key goes home.
public class VisitDungeonState : IGameState
{
    private readonly string m_userId;
    private readonly GuildInviteRequest.ThirdParty m_platform;

    public VisitDungeonState(string userId, GuildInviteRequest.ThirdParty platform)
    {
        m_userId = userId;
        m_platform = platform;
    }

    public void OnStateBegin()
    {
        ClientNet.RequestVisit(m_userId, m_platform.ToString());
    }

    public void OnStateEnd()
    {
        GameManager.PvpPlayer = null;
        BackKeyController.RemoveAllLastWithTarget(this);
    }

    public void OnDisconnect()
    {
        GameStateMachine.GameState = new LoginState(true);
    }

    public void OnLoadStateView()
    {
        LoadingScreen.SetState(LoadingScreen.State.LoadingBuild);
    }

    // The server's answer: the friend's dungeon.
    public void ShowDungeon(PlayerData friend)
    {
        GameManager.PvpPlayer = friend;
        GameManager.DungeonData = friend.Dungeon;
        GameObject hud = GameObject.Find("UI Root/HUD");
        if (hud != null) hud.SetActive(false);
        DungeonScene.Build();
        GameManager.DigController.enabled = GameManager.BuildController.enabled = false;
        LoadingScreen.SetState(LoadingScreen.State.Null);
        BackKeyController.PushNavigationCallback(GoHome);
    }

    // Home again: the player is fetched, which shows the HUD, and build mode builds the home dungeon.
    private void GoHome()
    {
        GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
    }
}
