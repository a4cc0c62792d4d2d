// VoxelBusters.NativePlugins notifications (NotificationService, CrossPlatformNotification): plain stand-in keeping the local notifications scheduled until they are cancelled; no remote registration happens.
using System;
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	[Flags]
	public enum NotificationType
	{
		Badge = 1,
		Sound = 2,
		Alert = 4
	}

	public enum eNotificationRepeatInterval
	{
		NONE
	}

	public class CrossPlatformNotification
	{
		public class iOSSpecificProperties
		{
			public bool HasAction { get; set; }
			public string AlertAction { get; set; }
			public int BadgeCount { get; set; }
		}

		public class AndroidSpecificProperties
		{
			public string ContentTitle { get; set; }
			public string TickerText { get; set; }
			public string LargeIcon { get; set; }
			public int BadgeCount { get; set; }
		}

		public string AlertBody { get; set; }
		public DateTime FireDate { get; set; }
		public eNotificationRepeatInterval RepeatInterval { get; set; }
		public iOSSpecificProperties iOSProperties { get; set; }
		public AndroidSpecificProperties AndroidProperties { get; set; }
	}

	public class NotificationService
	{
		public static event Action<string, string> DidFinishRegisterForRemoteNotificationEvent;

		// Not a VoxelBusters member: what is scheduled now, so tests can read it.
		public List<CrossPlatformNotification> ScheduledLocalNotifications { get; private set; } = new List<CrossPlatformNotification>();

		public void RegisterNotificationTypes(NotificationType types)
		{
		}

		public void ScheduleLocalNotification(CrossPlatformNotification notification)
		{
			ScheduledLocalNotifications.Add(notification);
		}

		public void CancelAllLocalNotification()
		{
			ScheduledLocalNotifications.Clear();
		}

		/// <summary>
		/// Does nothing here, while the plugin removes delivered notifications from the device's
		/// notification area.
		/// </summary>
		public void ClearNotifications()
		{
		}
	}
}
