/*
 * Static iOS counterparts of the Android notification calls; LocalNotificationManager calls them
 * when running on iOS, with the same arguments except the id.
 */
using UnityEngine;

namespace Mivorio
{
    public class IOSLocalNotification
    {

        public static void SendNotification(long delay, string title, string message, int badgeCount, bool isSilent = false)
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
