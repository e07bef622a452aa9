/*
 * Rebuilds the list each time the window is enabled: the old entries are destroyed, the template
 * is copied once per message of the current player, and the grid lays the copies out. With no
 * current player, the old list stays as it is.
 */
using UnityEngine;

// The notifications window that NotificationsHudButton opens: one entry (icon and text) per current notification message.
public class NotificationsWindow : MonoBehaviour
{
    public UIGrid Grid;
    public GameObject EntryTemplate;

    void OnEnable()
    {
        if (GameManager.CurrentPlayer == null)
            return;

        for (int i = Grid.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = Grid.transform.GetChild(i);
            // Detached first because Destroy waits until the frame ends, and Reposition below
            // would otherwise still count the dying entries.
            child.parent = null;
            Destroy(child.gameObject);
        }

        foreach (NotificationData.Message message in GameManager.CurrentPlayer.CollectAllNotificationMessages())
        {
            GameObject entry = (GameObject)Instantiate(EntryTemplate);
            entry.name = message.uuid;
            entry.transform.parent = Grid.transform;
            entry.SetActive(true);
            entry.GetComponentInChildren<UISprite>().spriteName = message.icon_id;
            // A raw string wins over the string table; a missing parameter list becomes an empty
            // one.
            entry.GetComponentInChildren<UILabel>().text = message.raw_string != null
                ? message.GetLocalizedRawString()
                : StringTables.Ui[message.string_id, message.string_params ?? new string[0]];
        }
        Grid.Reposition();
    }
}
