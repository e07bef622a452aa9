/// <summary>
/// Holds the replay for the PvP replay game state, keeping it only if its version is allowed and
/// its player data parses; otherwise m_replay stays null, which IsReplayDataReady reports as not
/// ready. OnStateBegin pauses turn ticking, publishes the replay and its player into GameManager
/// and switches the loading screen, while OnStateEnd dumps replay metrics and clears
/// GameManager.Replay.
/// </summary>
public class PvpReplayState : IGameState
{
  ReplayData m_replay;
  PlayerData m_replayPlayer;
  
  public PvpReplayState( ReplayData replay )
  {
    //the player data version is saved not grabbed from the game manager, so let's just clean that up beforehand
    if( replay != null )
    {
      if( !replay.VersionAllowed() )
      {
        // Returning here leaves both fields null, so IsReplayDataReady returns false.
        return;
      }

      PlayerData pd = replay.ParsePlayerData();

      if( pd == null )
      {
        return;
      }

      m_replayPlayer = pd;
    }
    m_replay = replay;
  }
  public bool IsReplayDataReady()
  {
    return m_replay != null;
  }
  public void OnStateBegin()
  {
    if( TurnController.Instance != null )
      TurnController.Instance.PauseTurnTick( TurnController.ResumeCatchUpType.NONE );
    GameManager.Replay = m_replay;
    GameManager.PvpPlayer = m_replayPlayer;
    if(GameManager.ReplaySummary != null )
    {
      GameManager.PvpPlayer.SetMaxResourcesToCurrent( 0 );
    }
    LoadingScreen.SetState( LoadingScreen.State.LoadingRaid );
  }
  public void OnStateEnd()
  {
    if( GameManager.Replay != null )
    {
      GameManager.Replay.DumpReplayMetrics();
    }
    GameManager.Replay = null;
  }
  public void OnDisconnect()
  {
    // Goes to the title screen when there is no NetworkController, or in the main tutorial unless
    // the disconnect was an idle one; otherwise it restarts at a new LoginState.
    if ((MonoSingleton<NetworkController>.Instance == null) || (DkUtil.InMainTutorial && (!MonoSingleton<NetworkController>.Instance.IsIdleDisconnect)))
      UnityEngine.Application.LoadLevel("TitleScreen");
    else
      GameStateMachine.GameState = new LoginState(true);
  }
  public void OnLoadStateView()
  {
  }
}
