/*
 * Drives a dig or build job's timer display from its progress updates. It shrinks a fill sprite,
 * writes the time left into a label, and shows an acceleration icon next to the label text while a
 * job acceleration is running. Clicking the timer selects the building or dig tag that the job
 * belongs to. Each update returns early while no timer is bound.
 */
using UnityEngine;

public class DigTimerController : TimerController {
    public UISprite Foreground;
    public UILabel Label;
    public GameObject AccelerateIcon;
    public UISprite AccelerateSprite;
    public Vector2 AccelerateIconOffset;

    protected override void UpdateProgressBar(float progress) {
        if (m_timer == null) {
            return;
        }
        if (Foreground != null) {
            // Fill is 1 minus progress, floored at 0.01 so the bar never empties completely. For
            // example, progress 0.75 gives 0.25, and progress 1 gives 0.01.
            Foreground.fillAmount = Mathf.Max(0.01f, 1 - progress);
        }
        if (Label != null) {
            Label.text = DkUtil.FormatShortTimerTextS(m_timer.TimeLeft, 2);
        }
        if (AccelerateIcon != null && AccelerateSprite != null && Label != null) {
            // Acceleration counts as active only while its end time is later than the synced
            // clock.
            bool accelerate = JobManager.GetAccelerationEndTime() > SyncClock.Current;
            if (accelerate) {
                // SetActive is only called when the visible state actually changes.
                if (!AccelerateIcon.activeSelf) {
                    AccelerateIcon.SetActive(true);
                }
                // The printed width is multiplied by the label's local x scale. For example, a
                // width of 40 at scale 0.5 becomes 20, and with an icon scale of 10 the icon moves
                // (20 + 10) * 0.5 = 15 left of the label position before the offset is added.
                float x = Label.font.CalculatePrintedSize(Label.text, Label.supportEncoding,
                        Label.symbolStyle).x;
                x *= Label.transform.localScale.x;
                Vector3 pos = Label.transform.localPosition;
                pos.x -= (x + AccelerateSprite.transform.localScale.x) * 0.5f;
                pos.x += AccelerateIconOffset.x;
                pos.y += AccelerateIconOffset.y;
                AccelerateIcon.transform.localPosition = pos;
            } else {
                if (AccelerateIcon.activeSelf) {
                    AccelerateIcon.SetActive(false);
                }
            }
        }
    }

    private void OnClick() {
        if (m_timer == null) {
            return;
        }
        // Build jobs select their building and dig jobs select the dig tag at the job position.
        // Any other job type ignores the click.
        if (m_timer.Job is BuildJob) {
            BuildJob buildJob = (BuildJob)m_timer.Job;
            buildJob.Building.OnBuildingSelected(true);
        }
        else if (m_timer.Job is DigJob) {
            GameManager.DigController.SelectDigTag(m_timer.Job.Position);
        }
    }
}
