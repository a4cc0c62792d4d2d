/*
 * Contract for turning notifications on or off, scheduling local notifications from a save
 * container, removing them, and remote-push registration events.
 */
using System;

public interface INotificationsWrapper
{
  event Action<string, string> OnRegisteredForRemotePushes; // On success

  void SetNotificationsEnabled(bool setEnabled);
  void ScheduleLocalNotifications(SaveContainer saveFile);
  void RemoveLocalNotifications();
}
