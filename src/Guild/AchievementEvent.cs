// The event an achievement counts (manifest "type"); AE_NONE is the value of an achievement without one.
public enum AchievementEvent
{
    AE_NONE = 0,
    AE_CHALLENGE_COMPLETE
}
