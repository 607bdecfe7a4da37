// Stand-in for the Plugin.FirebasePushNotification package (shared part): the three events the app
// listens to. The device (stubs/Device, through stubs/Android) raises them.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);
    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);
    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

    /// <summary>
    /// The plugin's interface also has members such as the current token and topic subscription;
    /// this stub keeps only the three events.
    /// </summary>
    public interface IFirebasePushNotification
    {
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
    }

    /// <summary>The plugin's events, raised by the platform when a token, a message or an opened notification arrives.</summary>
    public class FirebasePushNotification : IFirebasePushNotification
    {
        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

        /// <summary>
        /// These raise methods are public so the device can fire each event directly.
        /// </summary>
        public void RaiseTokenRefresh(string token) => OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));

        public void RaiseNotificationReceived(IDictionary<string, object> data) => OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));

        public void RaiseNotificationOpened(IDictionary<string, object> data) => OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
    }

    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotification Instance { get; } = new FirebasePushNotification();

        public static IFirebasePushNotification Current => Instance;
    }
}
