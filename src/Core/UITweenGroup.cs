/*
 * Group resolves the tween list lazily; when none were assigned, it searches the children and
 * caches the result into Tweens. Duration, IsRunning, Reset and Play all walk that list and skip
 * entries that have been destroyed.
 */
using UnityEngine;

// Plays a set of NGUI tweens together (those listed, else all tweens under this object).
public class UITweenGroup : MonoBehaviour
{
    public UITweener[] Tweens;

    private UITweener[] Group
    {
        get
        {
            if (Tweens == null || Tweens.Length == 0)
            {
                // Includes inactive children, which Play later activates.
                Tweens = GetComponentsInChildren<UITweener>(true);
            }
            return Tweens;
        }
    }

    // Time from Play until the last tween of the group ends.
    public float Duration
    {
        get
        {
            float duration = 0f;
            foreach (UITweener tween in Group)
            {
                // For example, one tween with delay 0.5 and duration 1 and another with delay 0
                // and duration 2 give a Duration of 2.
                if (tween != null) duration = Mathf.Max(duration, tween.delay + tween.duration);
            }
            return duration;
        }
    }

    public bool IsRunning
    {
        get
        {
            foreach (UITweener tween in Group)
            {
                // An enabled tweener counts as still playing.
                if (tween != null && tween.enabled) return true;
            }
            return false;
        }
    }

    public void Reset()
    {
        foreach (UITweener tween in Group)
        {
            if (tween != null) tween.Reset();
        }
    }

    public void Play()
    {
        Play(0f);
    }

    public void Play(float delay)
    {
        gameObject.SetActive(true);
        foreach (UITweener tween in Group)
        {
            if (tween == null) continue;
            tween.gameObject.SetActive(true);
            tween.Reset();
            // The given delay replaces each tween's own delay, so Duration afterwards reflects the
            // new value.
            tween.delay = delay;
            tween.Play(true);
        }
    }
}
