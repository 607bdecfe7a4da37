/*
 * Shared constants: the notification id and channel, the message names for push events
 * (NotificationCenter subscribes to FCM_MESSAGE_RECEIVED), the rich URL key prefix that NCMB
 * copies, and the priority codes.
 */
namespace QuaviVex.PushNotificationLib
{
    public class Const
    {
        public static readonly int FCM_NOTIFICATION_ID = 100;
        public static readonly string FCM_CHANNEL_ID = "fcm_notification_channel";
        public static readonly string FCM_MESSAGE_RECEIVED = "fcm_message_received";
        public static readonly string FCM_MESSAGE_DELETED = "fcm_message_deleted";
        public static readonly string FCM_MESSAGE_SENT = "fcm_message_sent";
        public static readonly string FCM_SEND_ERROR = "fcm_send_error";
        public static readonly string FCM_TOKEN_REFRESH = "fcm_token_refresh";
        public static readonly string FCM_EXCEPTION = "fcm_exception";
        public static readonly string RICHURL_PREFIX = "com.nifcloud.mbaas.RichUrl";
        /// <summary>
        /// Priority codes are mutable statics, unlike the readonly fields above, so any code can
        /// reassign them.
        /// </summary>
        public static int PRIORITY_HIGH = 1;
        public static int PRIORITY_NORMAL = 2;
        public static int PRIORITY_UNKNOWN = 0;
    }
}
