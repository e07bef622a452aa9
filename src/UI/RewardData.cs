// What a reward chest holds.
public class RewardData
{
    public uint gems;
    public uint gold;
    public uint stone;
}
