/*
 * Plain data holder for a notification's text, fire time, badge number, sound name and user-info
 * dictionary.
 */
using UnityEngine;
using System.Collections;

public class LocalNotificationAndroid
{
    public string alertBody = string.Empty;
    public System.DateTime fireDate;
    public int applicationIconBadgeNumber;
    public string soundName;
    public System.Collections.IDictionary userInfo;
}
