using System;
using System.Collections.Generic;
using UnityEngine;

// The battle replays window (opened by MenuUIController): a scrolling list of the player's defences, newest first,
// a scoreboard each with its revenge and replay buttons; raises WindowClosed when it is hidden.
public class ReplayWindow : MonoBehaviour
{
    public static event Action WindowClosed;

    public UIDraggablePanel DraggablePanel;
    public UIGrid Grid;
    public ReplayScoreboardWindow ScoreboardPrefab;

    private void OnEnable()
    {
        List<CombatSummary> summaries = new List<CombatSummary>();
        if (GameManager.CurrentPlayer != null) summaries.AddRange(GameManager.CurrentPlayer.combat_summaries);
        summaries.Sort((a, b) => b.attack_time.CompareTo(a.attack_time));
        DkUtil.PopulateGrid(Grid.transform, ScoreboardPrefab, summaries, (board, summary, index) =>
        {
            board.DraggablePanel = DraggablePanel;
            board.SetContent(summary, summary.raid_type);
        });
        Grid.Reposition();
        DraggablePanel.ResetPosition();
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
