/*
 * Shows a list of new features once for each change to their titles. ShowWindowIfNeeded compares a
 * hash of the titles with the one saved in PlayerPrefs and, when they differ, queues OpenWindow on
 * ActionQueue. OpenWindow fills the grid, saves the new hash and calls Show. CloseWindow, reached
 * through the back-key callback that Show pushes, hides the window and advances the queue.
 */
using UnityEngine;
using System;
using System.Text;

public class WhatsNewWindow : MonoSingleton<WhatsNewWindow>
{
	private const string c_SEEN_WHATS_NEW_KEY = "last_seen_whats_new";

	public GameObject WindowRoot;
	public UILabel NothingNewLabel;
	public UIGrid GridRoot;
	public WhatsNewWindowEntry LeftTemplate;
	public WhatsNewWindowEntry RightTemplate;
	public bool PlayWhatsNewVO;
	
	public bool ShouldShow
	{
		get;
		set;
	}
	
	public bool OpenWindow()
	{
		TelemetryManager.LogWindowDisplayed("WhatsNew", "", "");

		if (WindowRoot != null)
		{
			string newHash = HashEntries();

			if (newHash != "")
			{
				if (GridRoot != null && LeftTemplate != null)
				{
					DkUtil.PopulateAlternatingGrid<CoreData.WhatsNewEntry, WhatsNewWindowEntry>(GridRoot.transform, (new WhatsNewWindowEntry[] { LeftTemplate, RightTemplate }), GameManager.CoreData.new_features, WhatsNewWindowEntry.Populate);
				}

				if (NothingNewLabel != null)
				{
					NothingNewLabel.gameObject.SetActive(false);
				}
				
				// Saving here, not on close, means the list counts as seen as soon as it opens.
				PlayerPrefs.SetString(c_SEEN_WHATS_NEW_KEY, newHash);
			}

			ShouldShow = true;
			Show();
			// Returns false once the window is shown, and true only when WindowRoot is missing.
			return false;
		}
		else
		{
			return true;
		}
	}
	
	public void Hide()
	{
		if(WindowRoot != null)
		{
			WindowRoot.SetActive(false);
			PlayWhatsNewVO = false;
			BackKeyController.RemoveAllLastWithTarget(this);

			BuildUIController.Instance.FullscreenOverlay.SetActive(false);
		}
	}

	public void Show()
	{
		if (WindowRoot != null)
		{
			WindowRoot.SetActive(true);
			PlayWhatsNewVO = true;
			BackKeyController.PushNavigationCallback(CloseWindow);
			BuildUIController.Instance.FullscreenOverlay.SetActive(true);
		}
	}

	private void CloseWindow()
	{
		ShouldShow = false;
		Hide();
		ActionQueue.CallNextAction();
		BuildUIController.CloseWhatsNewClicked();
	}
	
	public void ShowWindowIfNeeded()
	{
		if (GameManager.CurrentPlayer == null)
		{
			return;
		}
		
		if (GameManager.CurrentPlayer.saved_tutorial_sequence != TutorialSequenceID.TUTORIAL_COMPLETE)
		{
			return;
		}
		
		if (!PlayerPrefs.HasKey("saw_eula"))
		{
			return;
		}

		string currentHash = PlayerPrefs.GetString(c_SEEN_WHATS_NEW_KEY, "");
		string newHash = HashEntries();

		// An empty hash means there are no entries, so nothing is queued even if the stored hash
		// differs.
		if (string.IsNullOrEmpty(newHash) || currentHash == newHash)
		{
			return;
		}

		ActionQueue.QueueAction(OpenWindow);
	}

	private string HashEntries()
	{
		if (GameManager.CoreData == null)
		{
			return "";
		}

		if (GameManager.CoreData.new_features.Count == 0)
		{
			return "";
		}
		
		string combinedString = "";
		
		foreach (CoreData.WhatsNewEntry e in GameManager.CoreData.new_features)
		{
			// Only titles feed the hash, so changing other entry fields does not bring the window
			// back.
			combinedString += e.title;
		}

		ulong hash = DkUtil.JenkinsHash(System.Text.UnicodeEncoding.UTF8.GetBytes(combinedString), 0, 0);

		// The 64-bit hash is stored as decimal text, the same form that ShowWindowIfNeeded
		// compares.
		return String.Format("{0}", hash);
	}

	private void Start()
	{
	}

	private void OnBackButtonClicked()
	{
		BackKeyController.GoBack();
	}
}
