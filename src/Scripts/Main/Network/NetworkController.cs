using System;
using UnityEngine;

// Tells why the connection was lost: an app paused longer than the turn clock can catch up (TurnController:
// 300 turns of 0.25 s) is shut down on resume as an idle disconnect.
public class NetworkController : MonoSingleton<NetworkController> {
  /// <summary>
  /// 300 turns × 0.25 s = 75 s.
  /// </summary>
  const double c_IDLE_DISCONNECT_SECONDS = 300 * 0.25;

  DateTime m_pausedAt;

  public bool IsIdleDisconnect { get; private set; }

  void OnApplicationPause(bool paused) {
    if( paused ) {
      m_pausedAt = DateTime.Now;
    } else {
      // Without a recorded pause, a resume never counts as idle.
      IsIdleDisconnect = m_pausedAt != default(DateTime) && (DateTime.Now - m_pausedAt).TotalSeconds > c_IDLE_DISCONNECT_SECONDS;
    }
  }
}
