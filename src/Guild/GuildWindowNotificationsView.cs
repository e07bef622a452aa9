/*
 * Sorts the guild's notifications newest first and lists one row each with its text and age,
 * showing an empty-state label when there are none.
 */
using UnityEngine;

// The guild's news (members joining and leaving, donations ...), newest first.
public class GuildWindowNotificationsView : MonoBehaviour, IGuildWindowView
{
    public UIGrid NotificationGrid;
    public GuildListItem NotificationPrefab;
    public UILabel EmptyLabel;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Refresh(GuildData data)
    {
        // Sorts the passed list in place, so the guild data itself keeps newest-first order
        // afterwards.
        data.notifications.Sort((a, b) => b.time.CompareTo(a.time));
        DkUtil.PopulateGrid<GuildData.Notification, GuildListItem>(NotificationGrid.transform, NotificationPrefab, data.notifications, (item, notification, index) =>
        {
            // The age is the synced clock's current time minus the notification time.
            item.Set(notification.text, string.Empty, DkUtil.FormatShortTimerTextMS(SyncClock.Current - notification.time));
        });
        NotificationGrid.Reposition();

        EmptyLabel.text = StringTables.Guild["NOTIFICATIONS_NONE"];
        EmptyLabel.gameObject.SetActive(data.notifications.Count == 0);
    }
}
