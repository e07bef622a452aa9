/*
 * Shows one help popup at a time for a resource meter, anchored to the widget that asked for it,
 * and closes it on the next touch. The static entry point forwards to the singleton, which
 * replaces any open popup, instantiates the prefab into the help-dialog panel and fills it with
 * text. The production line sums the modified drip rate of every built building of the resource's
 * building type. The storage line reads the current player's cap. A label is dropped whenever its
 * value is empty, so Battle shows only a title and description.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelpDialogController : MonoSingleton<HelpDialogController>, IInputListener
{
    /// <summary>
    /// This is the popup now open, or null before the first one is shown and after it is destroyed.
    /// </summary>
    private HelpDialog m_currentDialog;


    private void Awake() {}
    private void OnDestroy()
    {
        m_currentDialog = null;
    }

    #region public interface
    public static void ShowResourceHelpDialog(ResourceMeter.Resource resource, UIWidget attachedObject, Vector2 relativeOffset)
    {
        Instance.ShowResourceHelpDialog_(resource, attachedObject, relativeOffset);
    }
    #endregion

    private void ShowResourceHelpDialog_(ResourceMeter.Resource resource, UIWidget attachedObject, Vector2 relativeOffset)
    {
        if (m_currentDialog != null)
        {
            // A repeat request from the same widget while its popup is still visible is ignored,
            // so taps do not rebuild it. Any other request destroys the old popup first.
            if (m_currentDialog.gameObject != null && m_currentDialog.gameObject.activeInHierarchy && (m_currentDialog.AttachedObject == attachedObject))
            {
                return;
            }

            DestroyDialog(m_currentDialog);
            m_currentDialog = null;
        }

        HelpDialog dialog = CreateDialog("UI/Help Dialog", attachedObject, relativeOffset);

        string dripRateFormatted = GetResourceDripRate(resource);
        // The label is looked up only when a value exists. For Battle, both the drip value and the
        // storage value come back empty, so neither line appears.
        string dripRate = string.IsNullOrEmpty(dripRateFormatted) ? string.Empty : GetDripLabel(resource);

        string maxStorageFormatted = GetResourceMaxStorage(resource);
        string maxStorage = string.IsNullOrEmpty(maxStorageFormatted) ? string.Empty : GetMaxStorageLabel(resource);

        // The arguments are the title, then label and value for production, then label and value
        // for storage, then the description.
        dialog.Show(GetTitleByResourceType(resource), dripRate, dripRateFormatted, maxStorage, maxStorageFormatted, GetResourceDescription(resource));

        m_currentDialog = dialog;
    }

    private HelpDialog CreateDialog(string prefab, UIWidget attachedObject, Vector2 relativeOffset)
    {
        // The loaded prefab is instantiated and cast to GameObject, then registered with the
        // help-dialog panel. DestroyDialog later undoes that registration.
        GameObject go = (GameObject)GameObject.Instantiate(Resources.Load(prefab));
        PanelManager.AddToPanel(go, PanelManager.Panel.HelpDialog);

        HelpDialog dialog = go.GetComponentInChildren<HelpDialog>();
        if (dialog != null)
        {
            dialog.AttachedObject = attachedObject;
            // The offset is applied to the arrow's fill anchor, not to the popup's own position.
            dialog.ArrowFillAnchor.relativeOffset = relativeOffset;
        }

        return dialog;
    }

    private void DestroyDialog(HelpDialog dialog)
    {
        if (dialog != null)
        {
            // The popup is removed from the same panel it was added to in CreateDialog before its
            // GameObject is destroyed.
            PanelManager.RemoveFromPanel(dialog.gameObject, PanelManager.Panel.HelpDialog);
            Object.Destroy(dialog.gameObject);
        }
    }

    private static string GetResourceDripRate(ResourceMeter.Resource resource)
    {
        List<ResourceDrip> resourceDrips = GetResourceDrips(resource);

        // The rates are summed as an unsigned total. For example, two mines with modified rates 30
        // and 45 give 75, which is then passed with the format key to the building string table.
        uint totalProductionRate = 0;
        foreach (ResourceDrip drip in resourceDrips)
        {
            totalProductionRate += DkUtil.GetModifiedDripRate(drip);
        }

        // When no producing buildings exist, the result is an empty string, and the caller then
        // drops the production label too.
        return resourceDrips.Count > 0
                    ? StringTables.Building[GetDripRateFormatKey(resource), totalProductionRate]
                    : string.Empty;
    }

    private static string GetDripRateFormatKey(ResourceMeter.Resource resource)
    {
        string key = null;
        switch (resource)
        {
            case ResourceMeter.Resource.Gold:
                key = "FIELD_GOLD_PRODUCTION_FORMAT";
                break;
            case ResourceMeter.Resource.Stone:
                key = "FIELD_STONE_PRODUCTION_FORMAT";
                break;
            case ResourceMeter.Resource.Mana:
                key = "FIELD_MANA_PRODUCTION_FORMAT";
                break;
        }

        // Any resource not listed falls back to the bare "{0}" pattern, which shows only the
        // number.
        return key ?? "{0}";
    }

    private static string GetResourceMaxStorage(ResourceMeter.Resource resource)
    {
        // Without a current player there is no cap to show, so the storage line and its label are
        // both dropped.
        if (GameManager.CurrentPlayer == null)
        {
            return string.Empty;
        }

        switch (resource)
        {
            case ResourceMeter.Resource.Gold:
                return GameManager.CurrentPlayer.MaxGold.ToString();
            case ResourceMeter.Resource.Stone:
                return GameManager.CurrentPlayer.MaxStone.ToString();
            case ResourceMeter.Resource.Mana:
                return GameManager.CurrentPlayer.MaxMana.ToString();
        }

        // Battle and any other unlisted resource have no cap.
        return string.Empty;
    }

    #region Building Type To Resource Mapping
    private static List<ResourceDrip> GetResourceDrips(ResourceMeter.Resource resource)
    {
        List<ResourceDrip> resourceDrips = new List<ResourceDrip>();
        // An empty building type, as for Battle, returns the new empty list.
        string targetBuildingType = GetBuildingTypeForResource(resource);
        if (  !string.IsNullOrEmpty(targetBuildingType) )
        {
            // Get tower data
            TieredBuildingData resourceBuildingData = GameManager.CoreData.GetTieredBuildingData(targetBuildingType);

            // Loop through each tower and add to the cost calculations
            foreach (DungeonData.Building building in GameManager.DungeonData.GetBuildingsByType(targetBuildingType))
            {
                if (building.tier < 0)
                {
                    // Building doesn't exist yet, skip it
                    continue;
                }

                // Get the tower data and building element
                BuildingData data = resourceBuildingData.GetTier(building.tier);
                // Get the tower's ability meter behavior.
                ResourceDrip drip = DkUtil.FindBehaviorOfType<ResourceDrip>(data.behaviors);
                // Tiers whose behaviors include no ResourceDrip add nothing. The count and the sum
                // therefore cover only producing buildings.
                if (  drip != null)
                {
                    resourceDrips.Add(drip);
                }
            }
        }

        return resourceDrips;
    }

    private static string GetBuildingTypeForResource(ResourceMeter.Resource resource)
    {
        switch (resource)
        {
            case ResourceMeter.Resource.Gold:
                // These strings are used as building type keys for both the core data lookup and
                // the dungeon's building query.
                return "gold_mine";
            case ResourceMeter.Resource.Stone:
                return "stone_quarry";
            case ResourceMeter.Resource.Mana:
                return "library";
        }

        return string.Empty;
    }
    #endregion

    private static string GetDripLabel(ResourceMeter.Resource resource)
    {
        string key = null;
        switch (resource)
        {
            case ResourceMeter.Resource.Gold:
                key = "HUD_HELP_DIALOG_GOLD_PROD";
                break;
            case ResourceMeter.Resource.Stone:
                key = "HUD_HELP_DIALOG_STONE_PROD";
                break;
            case ResourceMeter.Resource.Mana:
                key = "HUD_HELP_DIALOG_MANA_PROD";
                break;
        }

        // An unlisted resource returns an empty string without touching the string table.
        return key != null ? StringTables.Ui[key] : string.Empty;
    }

    private static string GetMaxStorageLabel(ResourceMeter.Resource resource)
    {
        string key = null;
        switch (resource)
        {
            case ResourceMeter.Resource.Gold:
                key = "HUD_HELP_DIALOG_GOLD_STORAGE";
                break;
            case ResourceMeter.Resource.Stone:
                key = "HUD_HELP_DIALOG_STONE_STORAGE";
                break;
            case ResourceMeter.Resource.Mana:
                key = "HUD_HELP_DIALOG_MANA_STORAGE";
                break;
        }

        // An unlisted resource returns an empty string without touching the string table.
        return key != null ? StringTables.Ui[key] : string.Empty;
    }

    private static string GetTitleByResourceType(ResourceMeter.Resource resource)
    {
        string key = null;
        switch (resource)
        {
            case ResourceMeter.Resource.Gold:
                key = "HUD_HELP_DIALOG_GOLD_TITLE";
                break;
            case ResourceMeter.Resource.Stone:
                key = "HUD_HELP_DIALOG_STONE_TITLE";
                break;
            case ResourceMeter.Resource.Mana:
                key = "HUD_HELP_DIALOG_MANA_TITLE";
                break;
            // Battle is listed here and in the description, but not in the production or storage
            // lookups, so its popup carries text without numbers.
            case ResourceMeter.Resource.Battle:
                key = "HUD_HELP_DIALOG_CP_TITLE";
                break;
        }

        return key != null ? StringTables.Ui[key] : string.Empty;
    }

    private static string GetResourceDescription(ResourceMeter.Resource resource)
    {
        string key = null;
        switch (resource)
        {
            case ResourceMeter.Resource.Gold:
                key = "HUD_HELP_DIALOG_GOLD_DESCRIPTION";
                break;
            case ResourceMeter.Resource.Stone:
                key = "HUD_HELP_DIALOG_STONE_DESCRIPTION";
                break;
            case ResourceMeter.Resource.Mana:
                key = "HUD_HELP_DIALOG_MANA_DESCRIPTION";
                break;
            case ResourceMeter.Resource.Battle:
                key = "HUD_HELP_DIALOG_CP_DESCRIPTION";
                break;
        }

        return key != null ? StringTables.Ui[key] : string.Empty;
    }

#region input
    /// <summary>
    /// Any touch closes a visible popup. The method returns false whether or not a popup was
    /// closed, like the other input handlers here.
    /// </summary>
    public bool OnTouchBegan(int touchId, Vector2 screenPos)
    {
        // A popup that exists but is inactive in the hierarchy is left in place.
        if (m_currentDialog != null && m_currentDialog.gameObject.activeInHierarchy)
        {
            DestroyDialog(m_currentDialog);
            m_currentDialog = null;
        }

        return false;
    }

    /// <summary>
    /// This and the remaining input handlers do nothing and return false.
    /// </summary>
    public bool OnTouchContinued(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove)
    {
        return false;
    }

    public bool OnTouchMoved(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove)
    {
        return false;
    }

    public void OnTouchEnded(int touchId){}

    public bool OnTap(int touchId, Vector2 screenPos)
    {
        return false;
    }

    public bool OnHold(int touchId, Vector2 screenPos)
    {
        return false;
    }
#endregion // input

    public void OnUIClick() { }
}
