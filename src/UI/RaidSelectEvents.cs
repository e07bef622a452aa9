// The events the raid select views raise.
public static class RaidSelectEvents
{
    public delegate void OnRaidSelectedEventHandler(SelectedRaid data);
    public delegate void OnCampaignSelectedEventHandler();
}
