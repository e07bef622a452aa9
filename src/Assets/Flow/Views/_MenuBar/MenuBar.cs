/*
 * Collapsible side menu. Drags expand or collapse it through two position tweens, and each menu
 * action opens a window and restarts an auto-collapse timer. It starts collapsed. ToggleCollapsed
 * plays the matching tween and sound, schedules or cancels itself with Invoke, and flips
 * m_collapsed; when the tween finishes, the collapse icon is flipped. Google Play buttons show
 * only on non-Amazon devices.
 */
using UnityEngine;

public class MenuBar : MonoBehaviour
{
    // shared with tweening colliders
    public UISprite CollapseButtonIcon;

    // controled via editor in parent
    public float AutoCollapseDelay = 10f;

    // named by widget
    public GameObject CollapseButton;
    public UIGrid Grid;
    public GameObject GooglePlayOnlyButtons;
    public TweenPosition PositionTweenIn;
    public TweenPosition PositionTweenOut;

    bool m_collapsed = true;
    /// <summary>
    /// Set on press outside the main tutorial and cleared after each toggle, so one press can
    /// toggle the menu at most once.
    /// </summary>
    bool m_collapsePressed;

    //-------------------------------------------------------------------------
    void Start()
    {
        if (!SocialController.isDeviceAmazon())
        {
            GooglePlayOnlyButtons.SetActive(true);
        }
        else
        {
            GooglePlayOnlyButtons.SetActive(false);
        }
    }

    //-------------------------------------------------------------------------
    void OnAvailableUpgradesClicked()
    {
        // Each menu action restarts the timer rather than collapsing the menu at once.
        BuildUIController.OpenAvailableUpgradesClicked();
        RestartAutoCollapse();
    }

    //-------------------------------------------------------------------------
    void OnMenuClicked()
    {
        MenuUIController.ShowSettingsMenu();
        RestartAutoCollapse();
    }

    //-------------------------------------------------------------------------
    void OnGameMenuClicked()
    {
        MenuUIController.ShowGameSettingsMenu();
        RestartAutoCollapse();
    }

    //-------------------------------------------------------------------------
    void OnAchievementsClicked()
    {
        MenuUIController.ShowAchievementsWindow();
        RestartAutoCollapse();
    }

    //-------------------------------------------------------------------------
    void OnConversionClicked()
    {
        MenuUIController.ShowDreadstoneConversionWindow();
        RestartAutoCollapse();
    }

    //-------------------------------------------------------------------------
    void OnGooglePlayLeaderboardClicked()
    {
        if (SocialController.Instance != null)
        {
			SocialController.Instance.GC_ShowLeaderboardUI();
        }

        RestartAutoCollapse();
    }

    //-------------------------------------------------------------------------
    void OnGooglePlayAchievementsClicked()
    {
        if (SocialController.Instance != null)
        {
			SocialController.Instance.GC_ShowAchievementUI();
        }

        RestartAutoCollapse();
    }

    //-------------------------------------------------------------------------
    void OnPositionTweenFinished()
    {
        // update collapse button icon
        Vector3 scale = CollapseButtonIcon.transform.localScale;
        // m_collapsed has already been flipped when the tween ends. Collapsing makes the y scale
        // positive and expanding negates it, so a scale of 1 becomes -1 on opening and returns to
        // 1 on closing.
        scale.y = m_collapsed ? Mathf.Abs(scale.y) : -scale.y;
        CollapseButtonIcon.transform.localScale = scale;
    }

    //-------------------------------------------------------------------------
    void OnPress(bool pressed)
    {
        // A press during the main tutorial records false, which disables drag toggling.
        m_collapsePressed = pressed && !DkUtil.InMainTutorial;
    }

    //-------------------------------------------------------------------------
    void OnDrag(Vector2 delta)
    {
        // Drags count only after a press recorded by OnPress.
        if (!m_collapsePressed)
            return;

        // For example, a drag with delta.x = 5 while collapsed toggles the menu open, but the same
        // drag while expanded does nothing.
        if (UICamera.currentTouch.current != CollapseButton)
        {
            // ignore drag actions on the collapse button

            // if left, collapse
            // if right, expand
            if ((delta.x > 0 && m_collapsed) || (delta.x < 0 && !m_collapsed))
                ToggleCollapsed();
        }
    }

    //-------------------------------------------------------------------------
    void ToggleCollapsed()
    {
        if (m_collapsed)
        {
            // Resetting before Play makes the tween start again from its beginning.
            PositionTweenIn.Reset();
            PositionTweenIn.Play(true);

            AudioController.PostEvent(AudioController.Ui.MenuOpen);

            // Outside the main tutorial, this schedules the auto-collapse and logs that the menu
            // was displayed. Invoke names the method by string, so renaming ToggleCollapsed would
            // break the timer.
            if (!DkUtil.InMainTutorial)
            {
                // auto collapse
                Invoke("ToggleCollapsed", AutoCollapseDelay);

                TelemetryManager.LogWindowDisplayed("Menu", string.Empty, string.Empty);
            }
        }
        else
        {
            PositionTweenOut.Reset();
            PositionTweenOut.Play(true);

            AudioController.PostEvent(AudioController.Ui.MenuClose);

            // Collapsing drops any pending auto-collapse.
            CancelInvoke("ToggleCollapsed");
        }

        m_collapsed = !m_collapsed;
        m_collapsePressed = false;
    }

    //-------------------------------------------------------------------------
    void RestartAutoCollapse()
    {
        // Cancelling first keeps only one toggle scheduled. The delay is in seconds, as Invoke
        // takes it.
        CancelInvoke("ToggleCollapsed");
        Invoke("ToggleCollapsed", AutoCollapseDelay);
    }
}
