// One-argument lookups some files use: the first tier of a building, the player's current tier of a spell.
public static class CoreDataExtensions
{
    public static BuildingData GetBuildingData(this CoreData data, string name)
    {
        return data.GetBuildingData(name, 0);
    }

    public static SpellData GetSpellData(this CoreData data, string name)
    {
        return data.GetSpellData(name, GameManager.CurrentPlayer != null ? GameManager.CurrentPlayer.GetSpellTier(name) : 0);
    }
}
