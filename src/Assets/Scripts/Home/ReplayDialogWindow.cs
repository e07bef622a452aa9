/*
 * Shows a popup listing attacks on the player's dungeon that happened since the last one the
 * player saw. It is queued through ActionQueue at hint priority. TryShowInternal collects the
 * combat summaries newer than a timestamp stored in PlayerPrefs and sums their elo deltas into
 * static fields that the nested RankView and ReplayView read through the singleton Instance. Open
 * pushes Continue as a back-navigation callback and Continue pushes Close, so back steps go from
 * the rank view to the replay list and then close. Close logs telemetry, stores the new last-seen
 * mark and advances the action queue.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplayDialogWindow : MonoBehaviour
{
    [SerializeField] private GameObject Window = null;
    [SerializeField] private UILabel WindowTitle = null;
    [SerializeField] private RankView Rank = null;
    [SerializeField] private ReplayView Replays = null;
    [SerializeField] private GameObject HappyHorny = null;
    [SerializeField] private GameObject ScaredHorny = null;

    /// <summary>
    /// Sum of elo_delta over the collected summaries, kept static so the nested views can read it.
    /// For example, deltas of -12 and +5 give -7, which shows the scared image.
    /// </summary>
    private static int delta_elo;

    #region Singleton

    public static ReplayDialogWindow Instance { get; private set; }

    /// <summary>
    /// Filled by TryShowInternal and read by ReplayView.SetData. Close logs each entry and updates
    /// the last-seen mark only when the list is non-empty.
    /// </summary>
    private static readonly List<CombatSummary> m_summaries = new List<CombatSummary>();

    private void Awake()
    {
        // Only the first instance registers itself; a later instance leaves Instance unchanged.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnCloseClick()
    {
        BackKeyController.GoBack();
    }

    private void OnContinueClick()
    {
        BackKeyController.GoBack();
    }

    /// <summary>
    /// The replay window is shown before Close runs, so CallNextAction sees it as showing and does
    /// not advance the queue. OnReplayWindowClosed advances the queue later.
    /// </summary>
    private void OnBattleReplaysClick()
    {
        BackKeyController.RemoveLast();
        ReplayWindow.WindowClosed += OnReplayWindowClosed;
        MenuUIController.ShowReplayWindow();
        Close();
    }

    private void OnRearmClick()
    {
        // Subscribing before opening lets the rearm button refresh when the rearm window closes;
        // the handler unsubscribes itself.
        RearmWindow.WindowClosed += OnRearmTrapsClosed;
        BuildUIController.OpenRearmAllWindowClicked();
    }
    #endregion

    #region Public Methods
    public static void TryShow()
    {
        // TryShowInternal returns false only when it opens the window. In that case the queue is
        // advanced later, from Close or from OnReplayWindowClosed.
        ActionQueue.QueueAction(TryShowInternal, ActionQueue.Priority.Hints);
    }

	public static bool IsWindowOpen
	{
		get { return Instance != null && Instance.Window.activeSelf; }
	}

    private static bool TryShowInternal()
    {
        if (Instance == null) return true;

        if (GameManager.CurrentPlayer != null
            && GameManager.CurrentPlayer.combat_summaries.Count > 0)
        {
            long currentTimeStamp = GetTimeStamp();
            // The mark is stored as a string. A missing or unparsable value leaves lastSeen at 0,
            // so every summary with a positive attack_time counts as new.
            string value = PlayerPrefs.GetString("last_seen_combat_summary_string");
            long lastSeen = 0;
            if (!string.IsNullOrEmpty(value))
            {
                long.TryParse(value, out lastSeen);
            }

            // A stored mark equal to the current synced time skips the whole check.
            if (!currentTimeStamp.Equals(lastSeen))
            {
                m_summaries.Clear();
                delta_elo = 0;

                for (int i = 0; i < GameManager.CurrentPlayer.combat_summaries.Count; i++)
                {
                    CombatSummary summary = GameManager.CurrentPlayer.combat_summaries[i];
                    // Only strictly newer attacks are kept. With lastSeen 1000, summaries at 900
                    // and 1200 keep only the one at 1200.
                    if (summary.attack_time > lastSeen)
                    {
                        m_summaries.Add(summary);
                        delta_elo += summary.elo_delta;
                    }
                }

                // All summaries are already seen, so nothing opens.
                if (m_summaries.Count == 0)
                {
                    return true;
                }

                Instance.Open();

                return false;
            }
        }

        return true;
    }

    private static void CallNextAction()
    {
        if (!MenuUIController.IsReplayWindowShowing())
        {
            ActionQueue.CallNextAction();
        }
    }

    private static long GetTimeStamp()
    {
        return SyncClock.Current;
    }

    private void Open()
    {
        Window.SetActive(true);

        AudioController.PostEvent(AudioController.Voice.BeenAttacked, 0);
        // Continue is pushed before the rank view activates, because RankView may call GoBack at
        // once.
        BackKeyController.PushNavigationCallback(Continue);

        Replays.Active = false;
        Rank.Active = true;
    }

    private void Close()
    {
        // Cached achievements are processed first; the hint sequence starts only when there were
        // none.
        if (!BuildUIController.ProcessCachedAchievements())
        {
            MonoSingleton<TutorialController>.Instance.StartHintSequenceQueue();
        }
        Window.SetActive(false);

        m_summaries.ForEach((CombatSummary summary) =>
        {
            TelemetryManager.LogDefendDungeonStolen(summary.elo_delta, summary.gold, summary.stone);
        });

        // Storing the current synced time means any summary with attack_time at or before now is
        // not shown again.
        if (m_summaries.Count > 0)
            PlayerPrefs.SetString("last_seen_combat_summary_string", GetTimeStamp().ToString());

        CallNextAction();
    }

    /// <summary>
    /// Switches to the replay list and makes the next back step close the window.
    /// </summary>
    private void Continue()
    {
        Rank.Active = false;
        Replays.Active = true;
        BackKeyController.PushNavigationCallback(Close);
    }

    private void OnRearmTrapsClosed()
    {
        RearmWindow.WindowClosed -= OnRearmTrapsClosed;
        Replays.RefreshRearmButton();
    }

    private void OnReplayWindowClosed()
    {
        ReplayWindow.WindowClosed -= OnReplayWindowClosed;
        ActionQueue.CallNextAction();
    }
    #endregion

    #region Nested type: RankView

    [System.Serializable]
    private class RankView
    {
        [SerializeField] private GameObject ViewParent;

        public bool Active
        {
            get { return ViewParent.activeSelf; }
            set { SetActive(value); }
        }

        private void SetActive(bool active)
        {
            ViewParent.SetActive(active);

            if (active)
            {
                // The happy image shows only for a positive total; zero or a loss shows the scared
                // one.
                Instance.HappyHorny.SetActive(delta_elo > 0);
                Instance.ScaredHorny.SetActive(!(delta_elo > 0));

                var league = GameManager.CurrentPlayer.league;
                if (league.was_promoted)
                {
                    Instance.WindowTitle.text = StringTables.Ui["SCOREBOARD_LEAGUE_RANK_UP"];
                }
                else if (league.was_demoted)
                {
                    Instance.WindowTitle.text = StringTables.Ui["SCOREBOARD_LEAGUE_RANK_DOWN"];
                }
                else
                {
                    // With neither a promotion nor a demotion, the rank view is skipped by going
                    // back, which runs the Continue callback pushed in Open.
                    BackKeyController.GoBack();
                }
            }
        }
    }

    #endregion

    #region Nested type: ReplayView

    [System.Serializable]
    private class ReplayView
    {
        [SerializeField] private GameObject ViewParent = null;
        [SerializeField] private UIGrid Grid = null;
        [SerializeField] private UIResourceDisplay Trophies = null;
        [SerializeField] private GameObject ReplaysButton = null;
        [SerializeField] private GameObject RearmButton = null;
        [SerializeField] private Transform LeftButtonPosition = null;
        [SerializeField] private Transform MiddleButtonPosition = null;
        [SerializeField] private ReplayDialogWindowListItem ListItemPrefab = null;

        public bool Active
        {
            get { return ViewParent.activeSelf; }
            set { SetActive(value); }
        }

        private void SetActive(bool active)
        {
            ViewParent.SetActive(active);

            if (active)
            {
                Instance.WindowTitle.text = StringTables.Ui["DIALOG_YOU_WERE_ATTACKED_TITLE"];
                SetData(m_summaries);
            }
        }

        public void RefreshRearmButton()
        {
            bool canShowIt = DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.REARM_TRAPS);
            // The rearm button needs the system switch on and a rearm cost above zero.
            canShowIt &= GameManager.Layout.RearmAllTrapsCost() > 0;

            RearmButton.SetActive(canShowIt);

            // The replays button moves to the left slot beside the rearm button, or to the middle
            // when that button is hidden. The zero local position snaps it onto the slot.
            ReplaysButton.transform.parent = RearmButton.activeSelf ? LeftButtonPosition : MiddleButtonPosition;
            ReplaysButton.transform.localPosition = Vector3.zero;
        }

        private void SetData(List<CombatSummary> data)
        {
            // The trophy display shows the summed delta rather than per-attack values; the grid
            // gets one item per summary.
            Trophies.SetResource(ResourceMeter.Resource.ELORating, delta_elo);

            DkUtil.PopulateGrid(
                Grid.transform,
                ListItemPrefab,
                data,
                (item, summary, index) =>
                {
                    item.SetData(summary);
                });

            RefreshRearmButton();
        }
    }

    #endregion

}
