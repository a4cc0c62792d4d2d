/*
 * Notifications implementation whose methods do nothing and which never raises its registration
 * event.
 */
using System;

public class NotificationsFakeWrapper : INotificationsWrapper
{
    public void SetNotificationsEnabled(bool setEnabled) {}

    public event Action<String, String> OnRegisteredForRemotePushes = (a, b) => { };
    public void ScheduleLocalNotifications(SaveContainer saveFile) {}
    public void RemoveLocalNotifications() {}
}
