/*
 * Base timer widget that shows an icon, a slider and remaining-time text. Progress comes from an
 * AdjustableTimer if one is set, or else from a start time and a duration in milliseconds measured
 * against the synced clock. Update refreshes the display while either source is live and hides the
 * object otherwise, and subclasses supply SpriteName.
 */
using UnityEngine;

public class SecondaryTimer : MonoBehaviour {
    public UILabel Text;
    public UISprite Icon;
    public UISprite IconBackground;
    public UISlider Slider;
    public FloatingUIController FloatingController;

    protected long m_startTime = 0;
    protected long m_durationMS = 0;

    protected AdjustableTimer m_timer;

    private void Awake() {
        PanelManager.AddToPanel(gameObject, PanelManager.Panel.Timer);
    }

    protected virtual void Update() {
        if (m_timer != null && m_timer.IsActive) {
            UpdateTimer();
        } else if (m_startTime != 0 && m_durationMS != 0) {
            UpdateTimer();
        } else {
            gameObject.SetActive(false);
        }
    }

    protected virtual string SpriteName {
        get {
            return string.Empty;
        }
    }

    protected void UpdateIcon() {
        Icon.spriteName = SpriteName;
        // Making the icon pixel-perfect can move its local position, so the original z depth is
        // restored afterwards.
        float originalZ = Icon.transform.localPosition.z;
        Icon.MakePixelPerfect();
        Vector3 iconPosition = Icon.transform.localPosition;
        iconPosition.z = originalZ;
        Icon.transform.localPosition = iconPosition;
        DkUtil.FitKeepingRatio(Icon.transform, IconBackground.transform.localScale, true);
    }

    protected void UpdateTimer() {
        if (m_timer != null) {
            Slider.sliderValue = m_timer.PercentComplete;
            Text.text = DkUtil.FormatShortTimerTextMS(m_timer.TimeRemainingMS, 1);
        } else {
            long endTime = m_startTime + m_durationMS;
            // Remaining time stops at zero once the clock passes the end; for example, start 1000,
            // duration 5000 and clock 4000 give 2000 ms left and a slider of 0.4.
            long time = SyncClock.Current > endTime ? 0L : endTime - SyncClock.Current;
            Slider.sliderValue = time / (float)m_durationMS;
            Text.text = DkUtil.FormatShortTimerTextMS(time, 1);
        }
    }
}
