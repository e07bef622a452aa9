// An amount of one resource: a price or a reward.
public class Currency
{
    public ResourceMeter.Resource currencyType;
    public uint amount;

    public Currency()
    {
        currencyType = ResourceMeter.Resource.None;
    }

    public Currency(long amount, ResourceMeter.Resource currencyType)
    {
        this.amount = amount > 0 ? (uint)amount : 0u;
        this.currencyType = currencyType;
    }
}
