// Stand-in for the Android local-notification device plugin: schedules nothing (no device here).
namespace Mivorio
{
    /// <summary>
    /// Android twin of IOSLocalNotification. The device plugin is not present, so every call
    /// returns without doing anything.
    /// </summary>
    public class AndroidLocalNotification
    {
        public static void SendNotification(int id, long delay, string title, string message, int badgeCount, bool isSilent)
        {
        }

        public static void CancelAllNotification()
        {
        }

        public static void ClearAllNotification()
        {
        }

        public static void ClearBadgeCount()
        {
        }
    }
}
