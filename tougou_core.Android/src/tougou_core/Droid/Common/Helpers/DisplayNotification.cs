/*
 * Posts an Android notification on the push channel that starts the given intent as an activity
 * when tapped.
 */
using Android.App;
using Android.Content;
using QuaviVex.PushNotificationLib;

namespace tougou_core.Droid.Common.Helpers
{
    public static class DisplayNotification
    {
        /// <summary>
        /// Ids start at FCM_NOTIFICATION_ID and grow by one with each call, so a new notification
        /// does not replace the last one.
        /// </summary>
        static int nextId = Const.FCM_NOTIFICATION_ID;

        /// <summary>
        /// Shows a notification on the push channel; tapping it starts contentIntent.
        /// </summary>
        public static void Create(Context context, string title, string body, int iconResId, Intent contentIntent)
        {
            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Android keeps the existing channel when one with the same id is created again, so
            // this runs on every call.
            manager.CreateNotificationChannel(new NotificationChannel(Const.FCM_CHANNEL_ID, "Push", NotificationImportance.Default));
            var notification = new Notification.Builder(context, Const.FCM_CHANNEL_ID)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(iconResId)
                .SetAutoCancel(true)
                .SetContentIntent(PendingIntent.GetActivity(context, 0, contentIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable))
                .Build();
            // With request code 0 and UpdateCurrent, intents for the same activity share one
            // pending intent, whose extras the latest call replaces.
            manager.Notify(nextId++, notification);
        }
    }
}
