/*
 * Shows a reward banner after a defense raid wave. ShowRaidReward activates the object, fills one
 * display per nonzero resource and centers the grid on the visible count, then plays the in and
 * out tweens. OnTweenOutComplete deactivates it again.
 */
using UnityEngine;

public class WaveRewardWindow : MonoBehaviour
{
	public UITweenGroup TweenIn;
	public UITweenGroup TweenOut;
	public UILabel HeadingLabel;
	public GameObject Resources;
	public UILabel ResourcesLabel;
	public UIResourceDisplay GoldResourceDisplay;
	public UIResourceDisplay StoneResourceDisplay;
	public UIResourceDisplay ManaResourceDisplay;
	public UIResourceDisplay GemResourceDisplay;
	public UIGrid ResourceDisplayGrid;

	public float ShowRewardTime;

	/// <summary>
	/// TweenOut.Play receives ShowRewardTime scaled by Time.deltaTime over the adjusted delta time;
	/// e.g. ShowRewardTime 2, deltaTime 0.016 and adjusted 0.032 pass 1.
	/// </summary>
	public void ShowRaidReward(PVEDefenseRaidData.Wave wave)
	{
		// Show the view
		gameObject.SetActive(true);
		SetResources(wave.reward);

		// Tween in
		TweenIn.Play(0);

		// Tween out after the reward time
		TweenOut.Play(ShowRewardTime * (Time.deltaTime / TimeScaleManager.GetAdjustedDeltaTime()));
	}

	void Start()
	{
		// Captions are set once from the UI string table when the object first starts.
		HeadingLabel.text = StringTables.Ui["WAVE_COMPLETE"];
		ResourcesLabel.text = StringTables.Ui["RESOURCES_EARNED"];
	}

	void SetResources(PVEDefenseRaidData.Reward reward)
	{
		if(reward != null)
		{
			// Counts visible slots for centering; e.g. gold 50, stone 0, mana 0, gem 3 gives two.
			int shownCount = 0;
			// The parent object is toggled, not just the display, so a zero amount hides its whole
			// slot.
			if(reward.gold != 0)
			{
				GoldResourceDisplay.SetResource(ResourceMeter.Resource.Gold, (int)reward.gold);
				GoldResourceDisplay.transform.parent.gameObject.SetActive(true);
				shownCount++;
			}
			else
				GoldResourceDisplay.transform.parent.gameObject.SetActive(false);

			


			if(reward.stone != 0)
			{
				StoneResourceDisplay.SetResource(ResourceMeter.Resource.Stone, (int)reward.stone);
				StoneResourceDisplay.transform.parent.gameObject.SetActive(true);
				shownCount++;
			}
			else
				StoneResourceDisplay.transform.parent.gameObject.SetActive(false);


			if(reward.mana != 0)
			{
				ManaResourceDisplay.SetResource(ResourceMeter.Resource.Mana, (int)reward.mana);
				ManaResourceDisplay.transform.parent.gameObject.SetActive(true);
				shownCount++;
			}
			else
				ManaResourceDisplay.transform.parent.gameObject.SetActive(false);


			if(reward.gem != 0)
			{
				GemResourceDisplay.SetResource(ResourceMeter.Resource.Gems, (int)reward.gem);
				GemResourceDisplay.transform.parent.gameObject.SetActive(true);
				shownCount++;
			}
			else
				GemResourceDisplay.transform.parent.gameObject.SetActive(false);

			// Runs after all four toggles so the count matches the final visible slots.
			DkUtil.CenterGridHorizontally(ResourceDisplayGrid, shownCount);

			Resources.SetActive(true);
		}
		else
		{
			// A null reward hides the whole resources section, leaving the heading.
			Resources.SetActive(false);
		}
	}

	void OnTweenOutComplete()
	{
		gameObject.SetActive(false);
	}
}
