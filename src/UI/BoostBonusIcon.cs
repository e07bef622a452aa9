// Which bonus a boost's value is displayed for.
public enum BoostBonusIcon
{
  CombatPoints
}
