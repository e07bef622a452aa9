/*
 * Builds the shop's item lists for each Category from CoreData and keeps them in a dictionary. The
 * constructor fills Main with category tiles and parses rooms, defenses, gems and two boost lists.
 * Resources is filled only by UpdateResourceCategory, and Gems is replaced by SetGemItems; gem
 * entries are kept only when CoreData.Store reports them visible. The indexer returns a fresh
 * empty list for categories never filled, such as Imps, or Resources before its update. Rooms and
 * defenses come from the same building type list, split by whether the type name contains "trap"
 * or "door".
 */
using System.Collections.Generic;

public class ShopData
{
    public enum Category
    {
        Main,
        Rooms,
        Defense,
        Imps,
        Gems,
        Resources,
        Boosts,
        /// <summary>
        /// BoostsData holds the priced boost items, while Boosts holds submenu copies of the same
        /// boosts with GemCost set to zero.
        /// </summary>
        BoostsData,
    }

    private readonly Dictionary<Category, List<ShopItemData>> m_categories;

    #region Public Methods

    public ShopData(CoreData data)
    {
        m_categories = new Dictionary<Category, List<ShopItemData>>();

        m_categories[Category.Main] = new List<ShopItemData>
        {
            new ShopCategoryData(Category.Rooms, "UI/Icons/icon_store_rooms", new List<TutorialSequenceID>{TutorialSequenceID.TUTORIAL_WORKSHOP_OPEN_ROOMS, TutorialSequenceID.TUTORIAL_WAREHOUSE_TWO} ),
            new ShopCategoryData(Category.Defense, "icon_store_traps", new List<TutorialSequenceID>{TutorialSequenceID.TUTORIAL_SPIKE_TRAP_OPEN_TRAPS}),
            new ShopCategoryData(Category.Imps, "icon_store_imps"),
            new ShopCategoryData(Category.Gems, "icon_store_gems"),
            new ShopCategoryData(Category.Resources, "icon_store_resources"),
            new ShopCategoryData(Category.Boosts, "icon_store_boosts"),
        };

        m_categories[Category.Rooms] = ParseRooms(data);
        m_categories[Category.Defense] = ParseDefenses(data);
        m_categories[Category.Gems] = ParseGems();
        m_categories[Category.Boosts] = ParseBoostsMenu(data);
        m_categories[Category.BoostsData] = ParseBoosts(data);
    }

    public List<ShopItemData> this[Category cat]
    {
        get
        {
            List<ShopItemData> items;
            if (m_categories.TryGetValue(cat, out items))
                return items;

            // A new list is returned on each call, so adding to it does not change the stored
            // data.
            return new List<ShopItemData>();
        }
    }

    /// <summary>
    /// used to make sure data is correct before any stores show up
    /// mainly needed as debug for when client is logged in but you start on login menu (skipping build scene )
    /// </summary>
    public static void EnsureDataExists()
    {
        // Creates the data only when it is missing; existing data is kept.
        if (GameManager.ShopData == null)
        {
            GameManager.ShopData = new ShopData(GameManager.CoreData);
        }
    }

    public void UpdateResourceCategory(CoreData data)
    {
        // Gold and Stone are limited so need to be updated.
        m_categories[Category.Resources] = ParseResources(data);
    }

    public void SetGemItems(List<ShopItemData> gemItems){
        // Entries that are not ShopGemsItemData, or are not visible in the store, are dropped.
        m_categories[Category.Gems] = FilterGemList(gemItems);
    }
    #endregion

    #region Private Methods

    private List<ShopItemData> ParseRooms(CoreData data)
    {
        List<ShopItemData> list = new List<ShopItemData>();
        foreach (string type in data.BuildingTypes)
        {
            // Types whose names contain trap or door belong to Defense. ParseDefenses uses the
            // inverse test, so each type lands in at most one of the two lists; "spike_trap", for
            // example, goes to defenses.
            if (type.Contains("trap") || type.Contains("door"))
                continue;

            TieredBuildingData tieredBuilding = data.GetTieredBuildingData(type);
            if (tieredBuilding == null)
                continue;

			// Buildings without a store layout are not offered in the shop.
			if( tieredBuilding.store_layout == null)
				continue;
            
            list.Add(new ShopBuildingItemData(tieredBuilding));
        }

        return list;
    }

    private List<ShopItemData> ParseDefenses(CoreData data)
    {
        List<ShopItemData> list = new List<ShopItemData>();
        foreach (string type in data.BuildingTypes)
        {
            if (!type.Contains("trap") && !type.Contains("door"))
                continue;

            TieredBuildingData tieredBuilding = data.GetTieredBuildingData(type);
            if (tieredBuilding == null)
                continue;

			if( tieredBuilding.store_layout == null)
				continue;

            list.Add(new ShopBuildingItemData(tieredBuilding));
        }

        return list;
    }

    private List<ShopItemData> ParseBoosts(CoreData data)
    {
        List<ShopItemData> list = new List<ShopItemData>();
        foreach (uint id in data.boosts_in_shop)
        {
            // Ids in boosts_in_shop that GetBoost does not resolve are skipped.
            Boost boost = data.GetBoost(id);
            if (boost != null)
            {
                list.Add(new ShopBoostData(boost));
            }
        }

        return list;
    }

    private List<ShopItemData> ParseBoostsMenu(CoreData data)
    {
        List<ShopItemData> list = new List<ShopItemData>();
        foreach (uint id in data.boosts_in_shop)
        {
            Boost boost = data.GetBoost(id);
            if (boost != null)
            {
                ShopBoostData item = new ShopBoostData(boost);
                // Submenu entries carry no gem cost; the priced copies live under BoostsData.
                item.IsSubMenu = true;
                item.GemCost = 0;
                list.Add(item);
            }
        }

        return list;
    }

    private List<ShopItemData> ParseGems()
    {
        List<ShopItemData> list = new List<ShopItemData>();
        // Filtering an empty list gives an empty Gems category until SetGemItems supplies items.
        return FilterGemList(list);
    }

    private List<ShopItemData> FilterGemList(List<ShopItemData> gemItems){
        List<ShopItemData> list = new List<ShopItemData>();

        // Without CoreData or its Store, every gem item is dropped.
        if (GameManager.CoreData==null || GameManager.CoreData.Store == null){
            return list;
        }


        foreach (ShopItemData gemItem in gemItems){
            ShopGemsItemData item = gemItem as ShopGemsItemData;
            if(item != null && GameManager.CoreData.Store.GetIsVisible(item.SellId, item.RawReceipt)){
                list.Add(gemItem);
            }
        }

        return list;
    }

    private List<ShopItemData> ParseResources(CoreData data)
    {
        // Capacity left under each cap; for example, MaxGold 5000 with gold 3200 gives 1800. The
        // same capacity is passed to every tier.
        uint availableGold = GameManager.CurrentPlayer.MaxGold - GameManager.CurrentPlayer.gold;
        uint availableStone = GameManager.CurrentPlayer.MaxStone - GameManager.CurrentPlayer.stone;

        // Three tiers each for gold and stone, ordered 100, 50 and 25, each tier with its own
        // icon.
        List<ShopItemData> result = new List<ShopItemData>
        {
            new ShopGoldItemData(100, availableGold, data, "icon_store_gold_03"),
            new ShopGoldItemData(50, availableGold, data, "icon_store_gold_02"),
            new ShopGoldItemData(25, availableGold, data, "icon_store_gold_01"),
            new ShopStoneItemData(100, availableStone, data, "icon_store_stone_03"),
            new ShopStoneItemData(50, availableStone, data, "icon_store_stone_02"),
            new ShopStoneItemData(25, availableStone, data, "icon_store_stone_01"),
        };

        return result;
    }

    #endregion

}
