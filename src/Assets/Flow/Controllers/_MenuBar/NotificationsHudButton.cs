/*
 * Turns a HUD badge on when any of the current player's notification messages asks for a badge,
 * and off otherwise. Clicking the button opens the notifications view. Start sets the badge once,
 * and UpdateBadge is public so it can be refreshed later.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationsHudButton : MonoSingleton<NotificationsHudButton>
{
    // widgets
    [SerializeField] private GameObject m_badge;

    //-------------------------------------------------------------------------
    void Start()
    {
        UpdateBadge();
    }

    //-------------------------------------------------------------------------
    public void UpdateBadge()
    {
        // With no player or no badge widget, the badge keeps whatever state it had.
        if (GameManager.CurrentPlayer == null || m_badge == null)
            return;

        List<NotificationData.Message> notifications = GameManager.CurrentPlayer.CollectAllNotificationMessages();
        foreach (NotificationData.Message message in notifications)
        {
            if (message.badge)
            {
                m_badge.SetActive(true);
                return;
            }
        }

        // couldn't found anything that fits criteria
        m_badge.SetActive(false);
    }

    //-------------------------------------------------------------------------
    void OnClick()
    {
        BuildUIController.OpenNotificationsClicked();
    }
}
