/*
 * Shows a popup for each achievement rank earned, one at a time. QueueAchievement drops rank 0 and
 * any rank marked to skip the window. ShowAchievement then either fills the window and starts its
 * slide-in and slide-out tweens or, while a popup is already animating, adds the entry to m_queue.
 * When the out tween finishes, OnTweenOutFinished either waits 0.33 s and shows the next queued
 * entry or hides the window.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementUnlockedWindow : MonoBehaviour
{
    public GameObject Window;
    public UISprite Icon;
    public UILabel AchievementName;

    public GameObject RewardParent;
    public UILabel RewardAmount;

    public TweenPosition TweenIn;
    public TweenPosition TweenOut;

    public float HangTime = 2f;

    /// <summary>
    /// Stays true from the start of one popup through the 0.33 s gap before the next queued one, so
    /// an achievement that arrives in that gap is queued and does not overlap.
    /// </summary>
    private bool m_animating;
    private readonly List<Tuple<AchievementsData.Achievement, uint>> m_queue = new List<Tuple<AchievementsData.Achievement, uint>>();

    public void QueueAchievement(string key, uint rank)
    {
        if (rank == 0)
            return;

        // Ranks arrive 1-based, but the ranks array is 0-based: rank 3 reads ranks[2].
        rank--;

        // check if achievement is hidden from window
        var achievement = GameManager.CoreData.Achievements.GetAchievement(key);
        var enabled = !achievement.skip_achievement_window && !achievement.ranks[(int)rank].skip_achievement_window;

        if (enabled)
            ShowAchievement(achievement, rank);
    }

    private void OnTweenOutFinished()
    {
        if (m_queue.Count > 0)
        {
            // show next
            Invoke("PopAchievement", 0.33f);
        }
        else
        {
            m_animating = false;
            Window.SetActive(false);
        }
    }

    private void StartTween(TweenPosition tween, float delay)
    {
        StartCoroutine(DelayedStartTween(tween, delay));
    }

    private System.Collections.IEnumerator DelayedStartTween(TweenPosition tween, float delay)
    {
        yield return new WaitForSeconds(delay);

        // The delay has already passed in WaitForSeconds, so the tween's own delay is zeroed to
        // avoid waiting twice.
        tween.delay = 0f;
        tween.enabled = true;
        tween.Reset();
        tween.Play(true);
    }

    private void ShowAchievement(AchievementsData.Achievement achievement, uint rank)
    {
        if (m_animating)
        {
            m_queue.Add(Tuple.Create(achievement, rank));
            return;
        }

        Window.SetActive(true);

        var title = DkUtil.GetAchievementDisplayName(achievement.key);
        AchievementName.text = title;
        Icon.spriteName = achievement.icon;

        StartTween(TweenIn, 0f);
        // The out tween starts once the in tween has played and HangTime has passed: with a 0.5 s
        // in tween and the default 2 s, it starts at 2.5 s.
        StartTween(TweenOut, TweenIn.duration + HangTime);
        AudioController.PostEvent(AudioController.Voice.EarnAchieve, 0.5f);
        AudioController.PostEvent(AudioController.Ui.Confirmed);
        m_animating = true;

        var reward = achievement.ranks[(int)rank].gem_reward;
        var hasReward = reward != 0;
        RewardParent.SetActive(hasReward);
        RewardAmount.text = DkUtil.FormatShortAmountText((int)reward);
    }

    private void PopAchievement()
    {
        if (m_queue.Count > 0)
        {
            var pair = m_queue[0];
            m_queue.RemoveAt(0);

            // Cleared so that ShowAchievement displays this entry and does not queue it again.
            m_animating = false;
            ShowAchievement(pair.First, pair.Second);
        }
    }
}
