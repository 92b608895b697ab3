// Stand-in for the Android local-notification device plugin: keeps what it is sent until it is cancelled or cleared (no device here).
using System.Collections.Generic;

namespace Mivorio
{
    /// <summary>
    /// Android twin of IOSLocalNotification. There is no device to show reminders, so each one
    /// sent is kept in Notifications, readable by a test or a run, until CancelAllNotification or
    /// ClearAllNotification.
    /// </summary>
    public class AndroidLocalNotification
    {
        public struct Notification
        {
            public int Id;
            public long Delay;
            public string Title;
            public string Message;
            public int BadgeCount;
            public bool IsSilent;
        }

        private static readonly List<Notification> _notifications = new List<Notification>();

        public static IReadOnlyList<Notification> Notifications => _notifications;

        public static void SendNotification(int id, long delay, string title, string message, int badgeCount, bool isSilent)
        {
            _notifications.Add(new Notification { Id = id, Delay = delay, Title = title, Message = message, BadgeCount = badgeCount, IsSilent = isSilent });
        }

        public static void CancelAllNotification()
        {
            _notifications.Clear();
        }

        public static void ClearAllNotification()
        {
            _notifications.Clear();
        }

        // No app icon shows a badge here.
        public static void ClearBadgeCount()
        {
        }
    }
}
