using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CampaignView : FullScreenUIWindow, IRaidSelectView
{
	public UIDraggablePanel RaidListPanel;
	public UIGrid RaidListGrid;
	public PVERaidsListItem RaidListItemPrefab;
	public GenericCaveListItem FirstListItemPrefab;
	public GenericCaveListItem EmptyListItemPrefab;
	public BaseCaveListItem LastListItemPrefab;
	public float Spacing = 160f;
	public UIScrollBar Scrollbar;
	public UISprite Background;
	public GameObject StalactitesAndStalagmites;
	public Transform PrefabsRoot;
	public float DarkestLuminance;
	public int NumExtraRows; // This is the number of extra rows to instantiate beyond the last Raid list item, this allows the list as a whole to have an empty space at the end

	int m_firstRaidListItemIndex = 1; // This is the first spot a PVERaidListItem should be in in the list
	PVERaidsListItem m_lastUnlockedRaid;

	static readonly Color s_topBackgroundColor = new Color(68f/255f, 50f/255f, 40f/255f); // This is the background color at the top of the list
	static readonly Color s_bottomBackgroundColor = new Color(13f/255f, 15f/255f, 15f/255f); // This is the background color when scrolled to the bottom

	public event RaidSelectEvents.OnRaidSelectedEventHandler OnRaidSelected;


	protected override void DoAwake()
	{
		DarkestLuminance = Mathf.Clamp(DarkestLuminance, 0f, 1f);
	}

	protected override void DoStart()
	{
		RaidListGrid.SortFunction = SortByOrderValue;

		Scrollbar.onChange += OnScrollbarChange;

		PopulateRaidList();
	}

	protected override void DoEnable ()
	{
		StalactitesAndStalagmites.SetActive(false);
	}

	protected override void DoDisable ()
	{
		StalactitesAndStalagmites.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	void OnForwardRaidSelectedEvent(SelectedRaid data)
	{
		if(OnRaidSelected != null)
		{
			OnRaidSelected(data);
		}
	}

	public void StartRaid(SelectedRaid data)
	{
		TelemetryManager.LogCampaignRaid(data.m_name, data.m_type.ToString());

		switch(data.m_type)
		{
			case RaidType.RAID_DEFEND:
				BuildUIController.FindDefenseRaidClicked(data.m_name);
				break;
			case RaidType.RAID_ATTACK:
				RaidSelectUtils.StartRaid(data);
				break;
		}
	}

	void PopulateRaidList()
	{
		if(GameManager.CurrentPlayer == null)
			return;

		RaidListItemPrefab.transform.parent.BroadcastMessage("Update", SendMessageOptions.DontRequireReceiver);

		int pveCampaignsIndex = 0;
		List<PVERaid> raids = GameManager.CoreData.pve_campaigns[pveCampaignsIndex];
		int totalNumberOfListItems = raids.Count; // Because of the way luminance is going to be assigned to the list items this number will grow as the tutorial data is processed

		// Add the first generic cave list item
		AddFirstListItem(0);

		// Reset the counter that determines the luminance of GenericCaveListItems
		GenericCaveListItem.ResetCount();

		//Add the Raid ListItems
		int orderIndex = m_firstRaidListItemIndex = 1;
		float luminanceForItem = 1f;

		// If the player is still in the tutorial we need to add those tutorial raids above the other raids that are available
		if(DkUtil.InMainTutorial)
		{
			TutorialRaidProgression raidProgression = TutorialController.GetTutorialRaidProgression();
			totalNumberOfListItems += raidProgression.raid_progression.Count;

			foreach(PVERaid raid in raidProgression.raid_progression)
			{
				luminanceForItem = CalculateLuminanceForItem(orderIndex, totalNumberOfListItems);

				AddRaidListItem(raid, orderIndex, true, luminanceForItem);

				orderIndex++;
			}
		}

		StartCoroutine(AddRaidListItemsSlowly(raids, totalNumberOfListItems, orderIndex));
        
		// This adds the extra EmptyListItems below the last PVERaidListItem
		int numberOfEmptyListItems = NumExtraRows + (orderIndex % 2); // I add one here theoretically offsetting for the items on the other side of the columns
		GenericCaveListItem lastEmptyListItem = null;
		for(int i = 1; i <= numberOfEmptyListItems; i++)
		{
			lastEmptyListItem = AddEmptyListItem(totalNumberOfListItems + i);
		}

		if(lastEmptyListItem != null)
			lastEmptyListItem.SetLastItem();

		//Add the last cap item
		int lastItemIndex = totalNumberOfListItems + NumExtraRows + 1 + 1; // 1 because we have an extra empty item, and 1 because we need the last item to have the highest OrderValue
		AddLastListItem(lastItemIndex);

		// This is what will actually position the RaidListItems
		RaidListPanel.ResetPosition();
		NGUITools.MarkParentAsChanged(RaidListGrid.gameObject);
	}

	void OnLastUnlockedRaidItemAdded()
	{
		if(m_lastUnlockedRaid != null && !m_lastUnlockedRaid.CompleteLabel.gameObject.activeSelf)
		{
			UICenterOnChild centerOnChild = m_lastUnlockedRaid.GetComponent<UICenterOnChild>();
			if(centerOnChild != null)
			{
				centerOnChild.Recenter();
			}
		}
	}
	IEnumerator AddRaidListItemsSlowly(List<PVERaid> raids, int totalNumListItems, int i)
	{
		foreach(PVERaid raid in raids)
		{
			// Adjust the luminance for each item using the given luminance parameter and the total number of list items.
			float luminance = CalculateLuminanceForItem(i, totalNumListItems);

			bool unlocked = AddRaidListItem(raid, i, false, luminance);
			if(!unlocked)
			{
				RaidListGrid.Reposition();
				RaidListPanel.MoveAbsolute(new Vector3(RaidListPanel.transform.localPosition.x, m_lastUnlockedRaid.transform.localPosition.y, RaidListPanel.transform.localPosition.z));
				OnLastUnlockedRaidItemAdded();
				DkUtil.CenterHorizontallyOnRow(RaidListGrid.transform.root, m_lastUnlockedRaid);

				yield return new WaitForSeconds(1f);
			}

			i++;
		}
	}

	void AddFirstListItem(int orderIndex)
	{
		GenericCaveListItem firstItem = (GenericCaveListItem)GameObject.Instantiate(FirstListItemPrefab);
		Transform firstItemTransform = firstItem.transform;
		firstItemTransform.parent = RaidListGrid.transform;
		firstItemTransform.name = "first_" + orderIndex;
		firstItemTransform.localScale = Vector3.one;
		firstItemTransform.localPosition = new Vector3(0f, -Spacing * (float)orderIndex, 0f);

		firstItem.gameObject.SetActive(true);

		firstItem.SetGenericItemData(orderIndex, 1f);
	}
    
	GenericCaveListItem AddEmptyListItem(int orderIndex)
	{
		GenericCaveListItem newPVERaidsListItem = (GenericCaveListItem)GameObject.Instantiate(EmptyListItemPrefab);
		Transform newListItemTransform = newPVERaidsListItem.transform;
		newListItemTransform.parent = RaidListGrid.transform;
		newListItemTransform.name = "empty_" + orderIndex;
		newListItemTransform.localScale = Vector3.one;
		newListItemTransform.localPosition = new Vector3(0f, -Spacing * (float)orderIndex, 0f);

		newPVERaidsListItem.gameObject.SetActive(true);

		newPVERaidsListItem.SetGenericItemData(orderIndex, DarkestLuminance);

		return newPVERaidsListItem;
	}

	void AddLastListItem(int orderIndex)
	{
		BaseCaveListItem newRaidListItem = (BaseCaveListItem)GameObject.Instantiate(LastListItemPrefab);
		Transform newListItemTransform = newRaidListItem.transform;
		newListItemTransform.parent = RaidListGrid.transform;
		newListItemTransform.name = "last_" + orderIndex;
		newListItemTransform.localScale = Vector3.one;

		newListItemTransform.localPosition = new Vector3(0f, -Spacing * (float)orderIndex, 0f);
		newRaidListItem.gameObject.SetActive(true);

		newRaidListItem.SetOrderValue(orderIndex);
	}

	bool AddRaidListItem(PVERaid raid, int orderIndex, bool isTutorialRaid, float luminance)
	{
		PVERaidsListItem newPVERaidsListItem = (PVERaidsListItem)GameObject.Instantiate(RaidListItemPrefab);
		Transform newListItemTransform = newPVERaidsListItem.transform;
		newListItemTransform.parent = RaidListGrid.transform;
		newListItemTransform.name = raid.raid_name;
		newListItemTransform.localScale = Vector3.one;
		newListItemTransform.localPosition = new Vector3(0f, -Spacing * (float)orderIndex, 0f);

		// When a RaidSelectEvent is triggered in PVERaidsListItem this view forwards that event if someone is listening to it
		newPVERaidsListItem.OnRaidSelected += OnForwardRaidSelectedEvent;

		bool itemIsUnlocked = orderIndex == m_firstRaidListItemIndex || 
			       (isTutorialRaid && (
				   	raid.type == RaidType.RAID_DEFEND || 
				   	(GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.completed_tutorial_defense_raid))) || // The reason this is here is there isn't a tutorial attack Raid.  After the player is done with the tutorial defend raid the first attack raid is not their turn.  Ideally this is the only raid that shows as unlocked after the tutorial is finished.
			       GameManager.CurrentPlayer.HasCompletedPVERaid(raid.type, raid.raid_name);

		newPVERaidsListItem.gameObject.SetActive(true);

		newPVERaidsListItem.SetRaidData(raid, itemIsUnlocked, orderIndex, luminance);

		if(itemIsUnlocked)
		{
			m_lastUnlockedRaid = newPVERaidsListItem;
		}

		return itemIsUnlocked;
	}

	void OnScrollbarChange(UIScrollBar sb)
	{
		if(sb.scrollValue < 0.05)
			Background.color = s_topBackgroundColor;
		else if(sb.scrollValue > 0.95)
			Background.color = s_bottomBackgroundColor;
	}

	void OnCloseButtonClicked()
	{
		BuildUIController.CloseRaidClicked();
	}

	void DestroyChildren(Transform parent)
	{
		foreach(Transform child in parent)
			GameObject.Destroy(child.gameObject);
	}

	float CalculateLuminanceForItem(int index, int totalItems)
	{
		if(totalItems == 0)
			return 1f;

		index -= m_firstRaidListItemIndex;
		float t = (float)index / (float)totalItems;

		return Mathf.Lerp(1f, DarkestLuminance, t);
	}

	public static int SortByOrderValue(Transform a, Transform b)
	{
		BaseCaveListItem itemA = a.GetComponent<BaseCaveListItem>();
		BaseCaveListItem itemB = b.GetComponent<BaseCaveListItem>();

		return itemA.OrderValue.CompareTo(itemB.OrderValue);
	}
}
