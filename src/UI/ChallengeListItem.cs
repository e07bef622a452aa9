/*
 * Each row takes its challenge data and completion state, works out from them whether it is
 * locked, and raises OnItemClicked with itself when clicked; Select and Unselect only toggle the
 * border.
 */
using System;
using UnityEngine;

// A row of the challenge window: name, reward, locked/completed state and selection highlight.
public class ChallengeListItem : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel RewardLabel;
    public GameObject SelectedBorder;
    public GameObject LockedIcon;
    public GameObject CompletedIcon;

    public event Action<ChallengeListItem> OnItemClicked;

    public ChallengeData Data { get; private set; }
    public bool Locked { get; private set; }
    /// <summary>
    /// A row without data sorts as order 0.
    /// </summary>
    public int OrderValue { get { return Data != null ? Data.display_order : 0; } }

    public void SetData(ChallengeData data, bool completed)
    {
        Data = data;
        // A completed challenge is never locked, even if the player no longer meets its
        // requirements; data must not be null here.
        Locked = !completed && !data.requirements.MeetsRequirements(GameManager.CurrentPlayer);

        NameLabel.text = DkUtil.GetChallengeDisplayName(data.challenge_name);
        RewardLabel.text = DkUtil.FormatAmountText(data.gem_reward);
        LockedIcon.SetActive(Locked);
        CompletedIcon.SetActive(completed);
        // Setting new data always clears the selection highlight.
        SelectedBorder.SetActive(false);
    }

    public void Select()
    {
        SelectedBorder.SetActive(true);
    }

    public void Unselect()
    {
        SelectedBorder.SetActive(false);
    }

    private void OnClick()
    {
        if (OnItemClicked != null)
        {
            OnItemClicked(this);
        }
    }
}
