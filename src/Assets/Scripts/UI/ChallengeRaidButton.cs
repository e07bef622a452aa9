using System.Collections;
using UnityEngine;

public class ChallengeRaidButton : RaidSelectButton
{
	[SerializeField]
	UILabel m_label;

	private void OnEnable()
	{
		StartCoroutine(OnEnableCR());
	}

	/// <summary>
	///  Workaround to call the Refresh() method after 
	///    a frame has passed.  This allows the GameManager
	///    and such to be ready to display the correct data.
	/// </summary>
	/// <returns>The enable CR.</returns>
	private IEnumerator OnEnableCR()
	{
		yield return new WaitForEndOfFrame();
		Refresh();
	}

	// Refreshing descriptive text
	private void Refresh()
	{
		if(m_label != null)
		{
			string skipChallengeName = null;
			if(GameManager.CoreData != null
				&& GameManager.CoreData.Challenges != null
				&& GameManager.CurrentPlayer != null)
			{
				var activeChallenges = GameManager.CoreData.Challenges.challenges;
				if(activeChallenges != null)
				{
					foreach(var challenge in activeChallenges)
					{
						if(!DkUtil.IsChallengeComplete(challenge) &&
							challenge.requirements.MeetsRequirements(GameManager.CurrentPlayer)
							&& challenge.enabled)
						{
							skipChallengeName = challenge.challenge_name;
							break;
						}
					}
				}
			}

			m_label.gameObject.SetActive(true);

			if(skipChallengeName == null)
			{
				m_label.text = StringTables.Challenges["CHAL_ALL_CHALLENGES_COMPLETE_01"];
			}
			else
			{
				m_label.text = string.Format("{0}:\n{1}",
					StringTables.Ui["RAID_BUTTON_SKIP"],
					DkUtil.GetChallengeDisplayName(skipChallengeName)
				);
			}
		}
	}
}
