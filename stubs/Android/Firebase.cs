// Stand-in for Firebase messaging, Google Play services, the Android half of
// Plugin.FirebasePushNotification and of Xamarin.Essentials: topics are kept, Play services are
// available, and the device raises the messaging callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp InitializeApp(Context context) => new FirebaseApp();
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The topics this device is subscribed to.</summary>
        public HashSet<string> Topics { get; } = new HashSet<string>();

        /// <summary>
        /// Returns null instead of a Task and changes the set at once; the real method subscribes
        /// through the messaging server and gives a Task that completes later.
        /// </summary>
        public object SubscribeToTopic(string topic) { lock (Topics) Topics.Add(topic); return null; }

        public object UnsubscribeFromTopic(string topic) { lock (Topics) Topics.Remove(topic); return null; }
    }

    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
            MessageId = Guid.NewGuid().ToString("N");
            SentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public string CollapseKey { get; set; }
        public string MessageId { get; }
        public string MessageType { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public IDictionary<string, string> Data { get; }
        public long SentTime { get; }
        /// <summary>
        /// Always null, as for a data-only message; the real method gives the notification payload
        /// when the message carries one.
        /// </summary>
        public object GetNotification() => null;
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnDeletedMessages() { }
        public virtual void OnMessageSent(string msgId) { }
        public virtual void OnSendError(string msgId, Java.Lang.Exception exception) { }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Gives Success whatever the device; the real check can report missing, outdated or
        /// disabled Play services.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => errorCode != ConnectionResult.Success;
        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Plugin.FirebasePushNotification
{
    public static class FirebasePushNotificationManager
    {
        /// <summary>An intent of an opened notification (one with extras) raises OnNotificationOpened.</summary>
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true)
        {
            if (intent != null && intent.Extras.Count > 0)
            {
                CrossFirebasePushNotification.Instance.RaiseNotificationOpened(intent.Extras.ToDictionary(e => e.Key, e => (object)e.Value));
            }
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Android.OS.Bundle bundle) { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}
