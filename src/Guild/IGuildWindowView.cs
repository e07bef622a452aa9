// One of the views the guild window switches between with its selector buttons.
public interface IGuildWindowView
{
    void Show();
    void Hide();
    void Refresh(GuildData data);
}
