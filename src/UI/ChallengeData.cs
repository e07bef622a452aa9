// One challenge of CoreData's challenge list: a fixed dungeon to beat, shown while enabled and open once its requirements are met.
public class ChallengeData
{
    public string challenge_name;
    public bool enabled = true;
    public int display_order;
    public uint gem_reward;
    public Requirements requirements = new Requirements();
}
