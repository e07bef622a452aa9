/*
 * Shows a rate-the-app prompt and stores the player's answer in PlayerPrefs. CanShowRateMyApp is
 * the static gate. Enabling the window schedules Reveal, and OnRevealFinished unlocks the buttons.
 * Each button handler records a choice and calls Hide, which plays the out tweens and advances
 * ActionQueue.
 */
using UnityEngine;
using System;

public class RateAppWindow : MonoBehaviour
{
	public GameObject AndroidAnchor;
	public GameObject IOSAnchor;

	public UITexture AndroidImage;
	public UITexture IOSImage;

	public int TweenGroupIn;
	public int TweenGroupOut;

	/// <summary>
	/// False until OnRevealFinished runs. Every click handler ignores input while it is false, and
	/// both Reveal and Hide reset it.
	/// </summary>
	private bool m_doneReveal = false;

	public float RevealDelay = 1.0f;

	private void Start()
	{
		AndroidAnchor.SetActive(false);
		IOSAnchor.SetActive(true);

		IOSImage.gameObject.SetActive(false);
		AndroidImage.gameObject.SetActive(true);
	}

	private void OnEnable()
	{
		TweenHelper.FastForwardTweens(transform.gameObject, TweenGroupOut);
		// Invoke looks the method up by name, so renaming Reveal silently stops the window from
		// appearing.
		Invoke("Reveal", RevealDelay);
	}

	public static bool DelayHasPassed()
	{
		if (PlayerPrefs.HasKey("finished_tutorial_at"))
		{
			DateTime prevDate = DateTime.Parse(PlayerPrefs.GetString("finished_tutorial_at"));
			// TimeSpan.Days counts whole days only. With a 3-day setting, 2 days 23 hours after
			// the tutorial still returns false.
			if ((DateTime.Now - prevDate).Days < GameManager.CoreData.days_to_delay_rate_my_app)
			{
				return false;
			}
		}
		else
		{
			return false;
		}

		return true;
	}

	public static bool CanShowRateMyApp()
	{
		// The suppress counter defaults to 1, so the prompt stays hidden until that key has been
		// written as exactly 0.
		return DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.RATE_MY_APP) &&
			!DkUtil.InAnyTutorial &&
			RateAppWindow.DelayHasPassed() &&
			PlayerPrefs.GetInt("has_declined_rate_app", 0) == 0 &&
			PlayerPrefs.GetInt("has_rated_app", 0) == 0 &&
			PlayerPrefs.GetInt("has_won_raid_after_delay", 0) == 1 &&
			PlayerPrefs.GetInt("rate_app_suppress_counter", 1) == 0;
	}

	private void OnRateClicked()
	{
		if (!m_doneReveal)
		{
			return;
		}

		PlayerPrefs.SetInt("has_rated_app", 1);
		Hide();

		string emuString = (SocialController.isDeviceAmazon() ? "amzn://apps/android?p=" : "market://details?id=") + NimbleController.GetBundleId();
		Application.OpenURL(emuString);
	}

	private void OnNoClicked()
	{
		if (!m_doneReveal)
		{
			return;
		}

		PlayerPrefs.SetInt("has_declined_rate_app", 1);
		Hide();
	}

	private void OnLaterClicked()
	{
		if (!m_doneReveal)
		{
			return;
		}

		PlayerPrefs.SetInt("rate_app_suppress_counter", (int)GameManager.CoreData.num_raids_to_supress_rate_my_app);
		Hide();
	}

	private void OnCloseButtonClicked()
	{
		if (!m_doneReveal)
		{
			return;
		}

		PlayerPrefs.SetInt("has_declined_rate_app", 1);
		Hide();
	}

	private void OnRevealFinished()
	{
		m_doneReveal = true;

		// The back key then acts as Later, not as a decline.
		BackKeyController.PushNavigationCallback(OnLaterClicked);
	}

	private void OnHideFinished()
	{
		transform.parent.gameObject.SetActive(false);
	}

	private void Reveal()
	{
		m_doneReveal = false;
		TweenHelper.StartTweens(gameObject, TweenGroupIn);

		AudioController.PostEvent(AudioController.Voice.RateApp);
	}

	private void Hide()
	{
		m_doneReveal = false;
		TweenHelper.StartTweens(gameObject, TweenGroupOut);

		BuildUIController.CloseRateMyAppWindow();
		ActionQueue.CallNextAction();
	}
}
