/*
 * Shows a panel for one dig job: a label naming the dug tile's type, plus cancel, rush and
 * cancel-rush buttons centred in a grid. SetJob binds the job and moves event subscriptions onto
 * it, and job start, job end and cube-state changes all call Refresh, which chooses the visible
 * buttons. Rushing either accelerates the job at once or starts a countdown in m_rushTimer. Update
 * ticks the countdown down each frame and accelerates the job when it reaches zero, unless Cancel
 * Rush clears it first. The rush cost label is rewritten every frame.
 */
using UnityEngine;
using System;

public class DigInfo : MonoBehaviour
{
    public UILabel Label;
    public UIGrid ButtonGrid;
    public GameObject RushButton;
    public GameObject CancelButton;
    public GameObject CancelRushButton;
    public GameObject RushTimer;
    public UISlider RushTimerSlider;
    public UILabel CostLabel;

    private Job m_job;
    /// <summary>
    /// Seconds left before a pending rush commits; a positive value means the countdown is showing,
    /// and zero or below means the rush button is offered instead.
    /// </summary>
    private float m_rushTimer;

    private void OnEnable()
    {
        RegisterForJobEvents(true);
    }

    private void OnDisable()
    {
        // A pending rush is dropped rather than left to resume when the panel is enabled again.
        if (m_job != null && IsRushCancelTimerShowing)
        {
            StopRushCancelTimer();
        }

        RegisterForJobEvents(false);
    }


    private void Update()
    {
        RefreshRushCost();
        if (IsRushCancelTimerShowing)
        {
            m_rushTimer -= Time.deltaTime;

            // The frame the timer crosses zero is the commit point, for example 0.01 s left minus
            // a 0.016 s frame gives -0.006. The next frame sees a non-positive timer, so
            // Accelerate runs once.
            if (!IsRushCancelTimerShowing)
            {
                m_job.Accelerate();
            }
            else
            {
                // The slider shows the remaining fraction: with rush_timer_s of 3 and 1.5 s left,
                // it reads 0.5.
                RushTimerSlider.sliderValue = m_rushTimer / GameManager.CoreData.rush_timer_s;
            }
        }
    }

    public void SetJob(Job job)
    {
        if (m_job != null && m_job != job && IsRushCancelTimerShowing)
        {
            StopRushCancelTimer();
        }

        // Unsubscribe before m_job is replaced, because RegisterForJobEvents acts on whatever
        // m_job holds at the time of the call.
        RegisterForJobEvents(false);

        m_job = job;

        // While inactive, subscription is left to OnEnable so handlers are not added twice.
        if (isActiveAndEnabled)
        {
            RegisterForJobEvents(true);
        }

        // Any countdown is cleared, so the job is shown with its normal rush option.
        m_rushTimer = 0;
        Refresh();
    }

    private void OnRushClicked()
    {
        if (GameManager.CurrentPlayer == null)
        {
            return;
        }

        // A rush needs at least RushGems gems; otherwise the gems prompt opens and nothing is
        // rushed.
        if (m_job.RushGems() <= GameManager.CurrentPlayer.gems)
        {
            // DkUtil decides from the cost whether a confirmation countdown is needed before
            // accelerating.
            if (DkUtil.ShouldShowRushCancelTimer(m_job.RushGems()))
            {
                StartRushCancelTimer();
            }
            else
            {
                m_job.Accelerate();
            }
        }
        else
        {
            DialogWindow.ShowGemsPrompt();
        }
    }

    private void OnCancelClicked()
    {
        if (GameManager.DigController == null)
        {
            return;
        }

        GameManager.DigController.CancelDig(m_job.Position);
        m_job.Cancel();
    }

    private void OnCancelRushClicked()
    {
        StopRushCancelTimer();
    }

    private void m_job_OnJobStarted()
    {
        Refresh();
    }

    #region Refresh
    #region SubscriptionManagement
    /// <summary>
    /// Does nothing without a Layout or a job, so no handlers are added or removed in those cases.
    /// Refresh is hooked to both job start and job end.
    /// </summary>
    private void RegisterForJobEvents(bool register)
    {
        if (GameManager.Layout == null)
        {
            return;
        }

        if (m_job == null)
        {
            return;
        }

        if (register)
        {
            GameManager.Layout.CubeStateChanged += OnCubeStateChanged;
            m_job.OnJobEndDelegate += Refresh;
            m_job.OnJobStartDelegate += Refresh;
        }
        else
        {
            GameManager.Layout.CubeStateChanged -= OnCubeStateChanged;
            m_job.OnJobEndDelegate -= Refresh;
            m_job.OnJobStartDelegate -= Refresh;
        }
    }
    #endregion

    #region RushTimer

    /// <summary>
    /// Flag for if the rush cancel timer should be showing, or if the rush button
    /// should be available.
    /// </summary>
    private bool IsRushCancelTimerShowing
    {
        get { return m_rushTimer > 0; }
    }

    /// <summary>
    /// Start the rush cancel timer and hide the option to rush the dig.
    /// </summary>
    private void StartRushCancelTimer()
    {
        m_rushTimer = GameManager.CoreData.rush_timer_s;
        Refresh();
    }

    /// <summary>
    /// Stops the rush cancel timer and returns the rush option on refresh.
    /// </summary>
    private void StopRushCancelTimer()
    {
        m_rushTimer = 0;
        Refresh();
    }
    #endregion

    private void Refresh()
    {
        // Without Layout or DigController nothing is updated; without a job the whole panel is
        // hidden.
        if (GameManager.Layout == null || GameManager.DigController == null)
        {
            return;
        }
        if (m_job == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // The label text is the UI string-table entry keyed by the name of the tile type at the
        // job's position.
        string message = StringTables.Ui.GetValue(GameManager.Layout[m_job.Position].TileType.ToString());
        if (IsRushCancelTimerShowing)
        {
            RushTimer.SetActive(true);
            CancelRushButton.SetActive(true);
            CancelButton.SetActive(false);
            RushButton.SetActive(false);

            message += Environment.NewLine;
        }
        else
        {
            CancelButton.SetActive(GameManager.DigController.CanCancelDig(m_job.Position));
            // Rush is offered only when the job outlasts the countdown: with rush_timer_s of 3 the
            // limit is 3000 ms, so a 2500 ms job shows no rush button.
            RushButton.SetActive(m_job.JobLengthMS > GameManager.CoreData.rush_timer_s * 1000);
            CancelRushButton.SetActive(false);
            RushTimer.SetActive(false);
            UpdateRushCostLabel();
        }

        Label.text = message;
        RepositionButtons();
    }

    /// <summary>
    /// Refreshes the rush cost label every frame in order to animate the rush cost
    /// number down.
    /// </summary>
    private void RefreshRushCost()
    {
        if (m_job != null)
        {
            UpdateRushCostLabel();
        }
    }

    private void RepositionButtons()
    {
        Transform buttonTransform = ButtonGrid.transform;
        Vector3 position = buttonTransform.localPosition;

        ButtonGrid.Reposition();

        if (buttonTransform.childCount > 0)
        {
            int buttonCount = 0;
            foreach (Transform child in buttonTransform)
            {
                if (child.gameObject.activeSelf)
                {
                    buttonCount++;
                }
            }

            // Centres the active buttons around the grid origin: 3 active buttons with cellWidth
            // 100 give x = -100.
            position.x = -(buttonCount - 1) * ButtonGrid.cellWidth * 0.5f;
        }

        buttonTransform.localPosition = position;
        BuildUIController.RepositionDigInfo();
    }

    private void OnCubeStateChanged(DungeonCube cube)
    {
        Refresh();
    }

    private void UpdateRushCostLabel()
    {
        // Formats the current rush gem cost through the GENERIC_NUMBER_FORMAT string-table entry.
        CostLabel.text = StringTables.Ui["GENERIC_NUMBER_FORMAT", m_job.RushGems()];
    }
    #endregion
}
