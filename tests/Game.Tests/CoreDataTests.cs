using Xunit;

// F10: CoreData's formulas on the constants the game-server stand-in sends (stubs/GameServer/data/core_data.json).
public class CoreDataTests
{
  static CoreData Loaded()
  {
    Scene.Start();
    return GameManager.CoreData;
  }

  [Fact]
  public void FormulasGiveTheHandWorkedValuesOfTheStandInsConstants()
  {
    CoreData c = Loaded();
    Assert.Equal(10u, c.GetRushGems(30 * 60 * 1000));      // 20 gems/h * 0.49999 h + 1
    // Division truncates: 500 / 10 = 50, plus 1.
    Assert.Equal(51u, c.GetResourceCost(500));             // 500 / 10 + 1
    Assert.Equal(22u, c.GetRefillManaGemCost(100));        // 2 + 100 * 0.2
    Assert.Equal(250u, c.GetImpGemCost(1));
    Assert.Equal(10u, c.GetImpSlapDurationM(2));
    Assert.Equal(1000u, c.GetRockMineTimeMS(DungeonTileType.DTT_SOFT_ROCK)); // 1 s, none in the stand-in's data
    Assert.Equal(3u, c.CalculateLevel(350));               // thresholds 0, 100, 300, 700, 1500
    Assert.Equal(2u, c.GetTributeGems(0));
    Assert.Equal(1u, c.GetTributeDreadstones(5));
  }

  [Fact]
  public void PiecewiseTablesPickTheSegmentOfTheAmount()
  {
    CoreData c = Loaded();
    // rush: segments start at 0, 60, 1440 min; a time on a boundary stays in the lower segment (1 ms is taken off)
    Assert.Equal(34u, c.GetRushGems(2 * 3600 * 1000));     // 15 * 1.99999 + 5
    Assert.Equal(364u, c.GetRushGems(24 * 3600 * 1000));   // 15 * 23.99999 + 5, not 10 * 24 + 20
    Assert.Equal(499u, c.GetRushGems(48 * 3600 * 1000));   // past the last entry: 10 * 47.99999 + 20
    Assert.Equal(1u, c.GetRushGems(0));
    // resources: segments start at 0, 1000, 10000; a boundary amount is in the upper segment
    Assert.Equal(100u, c.GetResourceCost(999));            // 999 / 10 + 1
    Assert.Equal(88u, c.GetResourceCost(1000));            // 1000 / 12 + 5
    Assert.Equal(1353u, c.GetResourceCost(20000));         // 20000 / 15 + 20
    // 0 / 10 + 1: even nothing costs the segment's 1.
    Assert.Equal(1u, c.GetResourceCost(0));
  }

  [Fact]
  public void LevelsFollowTheThresholdsAndStopAtTheLast()
  {
    CoreData c = Loaded();
    Assert.Equal(1u, c.CalculateLevel(99));
    Assert.Equal(2u, c.CalculateLevel(100));
    Assert.Equal(5u, c.CalculateLevel(1500));
    Assert.Equal(5u, c.CalculateLevel(1000000));
  }

  [Fact]
  public void TablesGiveZeroOrTheirLastEntryPastTheirEnd()
  {
    CoreData c = Loaded();
    Assert.Equal(0u, c.GetImpGemCost(4));
    Assert.Equal(0u, c.GetImpSlapDurationM(3));
    Assert.Equal(0u, c.GetRefillManaGemCost(0));
    Assert.Equal(3u, c.GetRefillManaGemCost(3));           // 3 * 0.2 rounds down to 0, at least 1 gem: 2 + 1
    Assert.Equal(0u, c.GetRockMineTimeMS(DungeonTileType.DTT_FLOOR));
    Assert.Equal(5u, c.GetTributeGems(10));                // more friends than the last entry: the last reward
    Assert.Equal(1u, c.GetTributeDreadstones(10));
  }
}
