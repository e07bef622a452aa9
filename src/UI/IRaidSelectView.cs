// A view of the raid select screen (the select view or the campaign list).
public interface IRaidSelectView
{
    event RaidSelectEvents.OnRaidSelectedEventHandler OnRaidSelected;

    void Show();
    void Hide();
    void StartRaid(SelectedRaid data);
}
