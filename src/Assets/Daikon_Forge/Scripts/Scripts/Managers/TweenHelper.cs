/*
 * Finds NGUI UITweener components on a GameObject, and optionally on its children, then restarts
 * them, snaps them to their end, or changes their delay. A tween group filter is applied when one
 * is given. Each overload without a group forwards group 0 with checkGroup false, so every tweener
 * found is affected.
 */
using UnityEngine;

public static class TweenHelper
{
	public static void StartTweens(GameObject go, bool includeChildren = false) {
		StartTweens(go, 0, includeChildren, false);
	}
	
	public static void StartTweens(GameObject go, int tweenGroup, bool includeChildren = false, bool checkGroup = true) {
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();
		
		foreach (UITweener tween in tweens) {
			// With checkGroup false the group number is ignored; otherwise only tweeners whose
			// tweenGroup equals it are touched.
			if (!checkGroup || tween.tweenGroup == tweenGroup) {
				StartTween(tween);
			}
		}
	}

	public static void StartTween(UITweener tween) {
		// Enabling first lets a disabled tweener run, and Reset rewinds it so Play(true) starts
		// from the beginning rather than from where it stopped.
		tween.enabled = true;
		tween.Reset();
		tween.Play(true);
	}
	
	public static void FastForwardTweens(GameObject go, bool includeChildren = false) {
		FastForwardTweens(go, 0, includeChildren, false);
	}
	
	public static void FastForwardTweens(GameObject go, int tweenGroup, bool includeChildren = false, bool checkGroup = true) {
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();
		
		foreach (UITweener tween in tweens) {
			if (!checkGroup || tween.tweenGroup == tweenGroup) {
				//Force the tween to sample their "final" position, which is the last frame of the tween.
				tween.Sample(1.0f, isFinished: true);
			}
		}
	}
	
	public static void SetTweenDelays(GameObject go, float delay, bool includeChildren = false) {
		SetTweenDelays(go, 0, delay, includeChildren, false);
	}
	
	public static void SetTweenDelays(GameObject go, int tweenGroup, float delay, bool includeChildren = false, bool checkGroup = true) {
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();
		
		foreach (UITweener tween in tweens) {
			if (!checkGroup || tween.tweenGroup == tweenGroup) {
				// Only the delay field changes and nothing is restarted here; call StartTweens
				// afterwards to play with the new delay.
				tween.delay = delay;
			}
		}
	}
}
