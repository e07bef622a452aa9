using System;
using UnityEngine;

// The battle replays window (opened by MenuUIController): the scoreboard of the latest defence, with its
// revenge and replay buttons; raises WindowClosed when it is hidden.
public class ReplayWindow : MonoBehaviour
{
    public static event Action WindowClosed;

    public ReplayScoreboardWindow Scoreboard;

    private void OnEnable()
    {
        CombatSummary latest = null;
        if (GameManager.CurrentPlayer != null)
        {
            foreach (CombatSummary summary in GameManager.CurrentPlayer.combat_summaries)
            {
                if (latest == null || summary.attack_time > latest.attack_time) latest = summary;
            }
        }
        Scoreboard.gameObject.SetActive(latest != null);
        if (latest != null) Scoreboard.SetContent(latest, latest.raid_type);
    }

    private void OnCloseClicked()
    {
        if (gameObject.activeSelf) BackKeyController.GoBack();
    }

    private void OnDisable()
    {
        if (WindowClosed != null)
        {
            WindowClosed();
        }
    }
}
