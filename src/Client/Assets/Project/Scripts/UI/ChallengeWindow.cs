/*
 * Lists the player's challenges in two tabs, the ones not yet done and the ones completed, and
 * shows the selected challenge in an info panel. SetData splits the challenge list into the two
 * lists and then calls SetCurrentTab. SetCurrentTab calls SetContent, which rebuilds the grid
 * items for the active tab and selects the first one. Clicking an item, a tab or the select button
 * all go through SetSelectedItem or SetCurrentTab. The data is loaded once in Start and loaded
 * again on each later enable.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeWindow : MonoBehaviour
{
    public enum ChallengeTypes
    {
        Incomplete = 0,
        Completed
    }

    public ChallengeInfoPanel InfoPanel;

    public UIGrid ItemGrid;

    public UIDraggablePanel DragPanel;

    public ChallengeListItem ChallengePrefab;

    public GameObject SelectButton;

    public GameObject CompletedTab;
    public UISprite CompleteUnselected;
    public UISprite AvailableUnselected;

    public GameObject QAUnlockButton;

    /// <summary>
    /// Items built for the current tab, kept in OrderValue order by SetContent so index 0 is the
    /// default selection.
    /// </summary>
    private List<ChallengeListItem> m_displayedItems = new List<ChallengeListItem>();

    private List<ChallengeData> m_completed = new List<ChallengeData>();
    private List<ChallengeData> m_available = new List<ChallengeData>();

    private ChallengeTypes m_currentTab;
    private ChallengeListItem m_selectedItem;

    /// <summary>
    /// Set when a challenge request is sent so that repeated select clicks send nothing more; only
    /// OnEnable clears it.
    /// </summary>
    private bool m_challengePending = false;
    /// <summary>
    /// In Unity, OnEnable runs before Start on first activation, so this flag lets Start do the
    /// first load and OnEnable do only the later ones.
    /// </summary>
    private bool m_hasStarted = false;

    private void Awake()
    {
        // The grid orders its children with the same OrderValue comparison that SetContent applies
        // to m_displayedItems, so the first list entry is also the first one shown.
        ItemGrid.SortFunction = SortByOrderValue;

        BadgeController.DisableBadge("challenge_button");
    }

    private void Start()
    {
        QAUnlockButton.SetActive(false);

        if (!m_hasStarted)
        {
            SetData(GameManager.CoreData.Challenges.challenges);
            m_hasStarted = true;
        }
    }

    private void OnEnable()
    {
        m_challengePending = false;

        if (m_hasStarted)
        {
            // Reload the data on Enable to make sure we capture any
            // updated from completed challenges.
            SetData(GameManager.CoreData.Challenges.challenges);
        }

        MonoSingleton<TutorialController>.Instance.StartOpenChallengeWindowHintSequence();
    }

    private void OnDisable()
    {
        BadgeController.DisableBadge("challenge_button");
    }

    private void Update()
    {
    }

    /// <summary>
    /// A challenge that is complete goes to m_completed even if it is disabled; an incomplete
    /// challenge that is disabled is dropped from both lists.
    /// </summary>
    public void SetData(List<ChallengeData> challenges)
    {
        m_completed.Clear();
        m_available.Clear();

        foreach (var data in challenges)
        {
            if (DkUtil.IsChallengeComplete(data))
            {
                m_completed.Add(data);
            }
            else if (data.enabled)
            {
                m_available.Add(data);
            }
        }

        // Every reload returns to the Incomplete tab, whichever tab was open before.
        SetCurrentTab(ChallengeTypes.Incomplete);

        // The Completed tab is hidden while there is nothing to show on it.
        if (m_completed.Count == 0)
        {
            CompletedTab.SetActive(false);
        }
        else
        {
            CompletedTab.SetActive(true);
        }
    }

    public void SetContent()
    {
        // Unlink the old items
        foreach (var item in m_displayedItems)
        {
            item.OnItemClicked -= ChallengeListItem_onClicked;
        }

        m_displayedItems.Clear();
        // Cleared before selecting so that SetSelectedItem neither calls Unselect on an item of
        // the old build nor returns early.
        m_selectedItem = null;

        DkUtil.PopulateGrid<ChallengeData, ChallengeListItem>(ItemGrid.transform, ChallengePrefab, GetDisplayList(), InitListItem);

        ItemGrid.Reposition();
        DragPanel.ResetPosition();

        m_displayedItems.Sort(CompareChallengeItems);

        if (m_displayedItems.Count > 0)
        {
            SetSelectedItem(m_displayedItems[0]);
        }
        else
        {
            SetSelectedItem(null);
        }
    }

    public void SetSelectedItem(ChallengeListItem selected)
    {
        // Only a repeat of the same non-null item returns early; null always passes through so the
        // info panel and button get cleared.
        if (selected != null && m_selectedItem == selected)
        {
            return;
        }
        
        if (m_selectedItem != null)
        {
            m_selectedItem.Unselect();
        }

        m_selectedItem = selected;

        if (m_selectedItem != null)
        {
            m_selectedItem.Select();
        }

        InfoPanel.SetData(m_selectedItem);

        // Selecting is allowed only for an unlocked item on the Incomplete tab.
        SelectButton.SetActive(m_selectedItem != null && !m_selectedItem.Locked && m_currentTab == ChallengeTypes.Incomplete);
    }

    public void OnCompleteTabClicked()
    {
        SetCurrentTab(ChallengeTypes.Completed);
    }

    public void OnIncompleteTabClicked()
    {
        SetCurrentTab(ChallengeTypes.Incomplete);
    }

    public void OnSelectClicked()
    {
        if (!m_challengePending && m_selectedItem != null && m_selectedItem.Data != null)
        {
            m_challengePending = true;

            DkUtil.RequestChallenge(m_selectedItem.Data.challenge_name);
        }
    }

    public void OnBackButtonClicked()
    {
        BackKeyController.GoBack(BackKeyController.BackKeyCallbackKey.NONE);
    }

    public void ChallengeListItem_onClicked(ChallengeListItem listItem)
    {
        SetSelectedItem(listItem);
    }

    private void SetCurrentTab(ChallengeTypes type)
    {
        m_currentTab = type;

        // Each tab shows the "unselected" sprite of the other tab.
        switch (m_currentTab)
        {
            case ChallengeTypes.Incomplete:
                AvailableUnselected.gameObject.SetActive(false);
                CompleteUnselected.gameObject.SetActive(true);
                break;
            case ChallengeTypes.Completed:
                AvailableUnselected.gameObject.SetActive(true);
                CompleteUnselected.gameObject.SetActive(false);
                break;
        }

        SetContent();
    }

    private List<ChallengeData> GetDisplayList()
    {
        if (m_currentTab == ChallengeTypes.Completed)
        {
            return m_completed;
        }
        return m_available;
    }

    private void InitListItem(ChallengeListItem listItem, ChallengeData data, int index)
    {
        // The second argument tells the item whether it is being shown on the Completed tab.
        listItem.SetData(data, m_currentTab == ChallengeTypes.Completed);

        listItem.OnItemClicked += ChallengeListItem_onClicked;
        // Adding UIDragPanelContents lets a drag that starts on the item scroll DragPanel.
        AddObjectToDraggablePanel(listItem.gameObject);

        m_displayedItems.Add(listItem);
    }

    private void AddObjectToDraggablePanel(GameObject go)
    {
        // hook them up to panel
        var contents = go.gameObject.AddComponent<UIDragPanelContents>();
        contents.draggablePanel = DragPanel;
    }

    private static int CompareChallengeItems(ChallengeListItem a, ChallengeListItem b)
    {
        return a.OrderValue.CompareTo(b.OrderValue);
    }

    /// <summary>
    /// Comparer for UIGrid; each child transform is expected to carry a ChallengeListItem.
    /// </summary>
    public static int SortByOrderValue(Transform a, Transform b)
    {
        var itemA = a.GetComponent<ChallengeListItem>();
        var itemB = b.GetComponent<ChallengeListItem>();

        return CompareChallengeItems(itemA, itemB);
    }
}
