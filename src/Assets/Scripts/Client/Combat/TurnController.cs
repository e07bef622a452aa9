/*
 * Runs the turn loop on real time, calling TurnManager.DoTurn every quarter second divided by the
 * time scale. Combat start and end events unpause and pause the tick. An application pause arms a
 * catch-up that replays missed turns on resume. It shuts the network down instead if too many
 * turns were missed or the schedule lies ahead of the clock. It also keeps a rolling frame rate
 * average that feeds the quality settings.
 */
using System;
using UnityEngine;

public class TurnController : MonoSingleton<TurnController> {
  public bool Paused = false;
  private DateTime m_startTime;
  private float m_turnInterval;
  private float m_nextTurnTime;
  private ResumeCatchUpType m_resumeCatchUpType;
  private bool m_combatStarted;
  private bool m_combatEnded;
  /// <summary>
  /// At 0.25 s per turn, 300 turns is 75 s of missed time.
  /// </summary>
  private readonly int m_maxTurnsToCatchUp = 300;

  public enum ResumeCatchUpType {
    NONE,
    CATCH_UP,
  };

  /// <summary>
  /// True while a catch-up resume is pending; LateUpdate clears it once the tick runs unpaused.
  /// </summary>
  public bool SkipInterpolation
  {
    get
    {
      return m_resumeCatchUpType == ResumeCatchUpType.CATCH_UP;
    }
  }

  public float GetCurrentTurnInterval() {
    return m_turnInterval;
  }

  static private float m_currentFps = 100f;
  static private float m_fpsUpdateInterval = 0.5f; //Time in s to update fps
  static private float m_fpsUpdateTimer = 0;  //Timer used to track when to update
  static private float m_sumFps = 0; //When calculating fps, a summation is used, then divided by the # of frames
  static private uint m_numFramesSinceFpsUpdate = 0;
  public static float CurrentFps() { return m_currentFps; }

  void Awake() {
    GameManager.TurnManager = new TurnManager();
    m_turnInterval = 1.0f / 4.0f;
    TimeScaleManager.Reset();
  }

  void Start() {
    m_startTime = DateTime.Now;
    m_nextTurnTime = TimeStamp;
    if (GameManager.CombatManager != null) {
      Paused = true;
      GameManager.CombatManager.OnCombatStart += CombatManager_OnCombatStart;
      GameManager.CombatManager.OnCombatEnd += CombatManager_OnCombatEnd;
    }
  }

  void OnDestroy() {
    if (GameManager.CombatManager != null) {
      GameManager.CombatManager.OnCombatStart -= CombatManager_OnCombatStart;
      GameManager.CombatManager.OnCombatEnd -= CombatManager_OnCombatEnd;
    }
  }

  void Update() {
    if (!Paused && TimeStamp >= m_nextTurnTime) {
      //Turn how long we were overdue onto the next step
      float overdueTime = TimeStamp - m_nextTurnTime;
      
      // Ignore overdue steps if they are exceptionally overdue.
      if (overdueTime > m_turnInterval)
        overdueTime = 0;

      if (GameManager.TurnManager != null) {
        GameManager.TurnManager.DoTurn();
      }

      // A time scale of 2 halves the gap to 0.125 s; a zero time scale leaves it at 0.25 s.
      float turnInterval = m_turnInterval;
      if (Time.timeScale != 0)
        turnInterval /= Time.timeScale;
      m_nextTurnTime = TimeStamp + turnInterval - overdueTime;
    } else if (Paused) {
      // Keeping the next turn at the current time while paused stops the first unpaused frame from
      // seeing a backlog.
      m_nextTurnTime = TimeStamp;
    }
      
    if (Time.timeScale != 0) {
      //fps calculations
      m_fpsUpdateTimer -= Time.deltaTime * (1f / Time.timeScale);
      m_sumFps = m_sumFps + Time.timeScale / Time.deltaTime;
      m_numFramesSinceFpsUpdate++;
      if (m_fpsUpdateTimer <= 0) {
        m_currentFps = m_sumFps / m_numFramesSinceFpsUpdate;
        m_fpsUpdateTimer = m_fpsUpdateInterval;
        m_sumFps = 0;
        m_numFramesSinceFpsUpdate = 0;
        DKQuality.UpdateQualitySettingsFramerateChange();
      }
    }
    DKQuality.UpdateQualitySettings();
  }

  void LateUpdate() {
    if (!Paused && SkipInterpolation) {
      m_resumeCatchUpType = ResumeCatchUpType.NONE;
      Resources.UnloadUnusedAssets();
    }
  }

  void OnApplicationPause(bool pause) {
    if (pause) {
      PauseTurnTick(ResumeCatchUpType.CATCH_UP);
    } else if (GameManager.CombatManager == null || (m_combatStarted && !m_combatEnded) ) {
      ResumeTurnTick();
    }
  }

  public void PauseTurnTick(ResumeCatchUpType resolveType) {
    Paused = true;
    m_resumeCatchUpType = resolveType;
  }

  public void ResumeTurnTick() {
    Paused = false;
    if (m_resumeCatchUpType == ResumeCatchUpType.CATCH_UP) {
      // Measured from the last scheduled turn time: 2.6 s overdue gives 10 replayed turns.
      float overdueTime = TimeStamp - m_nextTurnTime;
      if (overdueTime > m_turnInterval) {
        int numStepsToCatchup = Mathf.FloorToInt(overdueTime / m_turnInterval);
        if (numStepsToCatchup > m_maxTurnsToCatchUp) {
          ClientNet.Shutdown();
          return;
        }
        for (int i = 0; i < numStepsToCatchup; i++) {
          // Checked on each turn so the replay stops if anything pauses the tick partway through.
          if (!Paused) {
            GameManager.TurnManager.DoTurn();
            if (GameManager.CombatController != null)
              GameManager.CombatController.ConsumeSeconds(m_turnInterval);
          };
        }
        // The catch-up type stays set here, so SkipInterpolation holds until LateUpdate.
        m_nextTurnTime = TimeStamp + m_turnInterval;
      } else if (overdueTime < 0) {
        m_nextTurnTime = TimeStamp + m_turnInterval;
        ClientNet.Shutdown();
        return;
      } else {
        // Less than one interval overdue leaves nothing to replay, so normal ticking resumes.
        m_resumeCatchUpType = ResumeCatchUpType.NONE;
      }
    }
  }

  void CombatManager_OnCombatEnd() {
    m_combatEnded = true;
    Paused = true;
    TimeScaleManager.EndTimeScale(TimeScaleSource.FastForward);
  }

  void CombatManager_OnCombatStart() {
    m_combatStarted = true;
    Paused = false;
  }

  //Get a timestamp (in s) for current time
  private float TimeStamp {
    get { return Time.realtimeSinceStartup; }
  }
}
