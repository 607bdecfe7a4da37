/*
 * Single app-wide entry point to the platform push implementation; each method looks up that
 * implementation through Xamarin.Forms DependencyService on every call and returns its result
 * unchanged. First access to Instance subscribes to the received-message broadcast on
 * MessagingCenter and then calls the platform Init. From then on, incoming messages are re-raised
 * as the OnMessageReceived event.
 */
using System;
using Xamarin.Forms;

namespace QuaviVex.PushNotificationLib
{
    public class NotificationCenter
    {
        private static NotificationCenter _instance;

        public static NotificationCenter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NotificationCenter();
                    _instance.InitNotification();
                }

                return _instance;
            }
            // The setter is private and has an empty body, so the instance is only ever set by the
            // getter's lazy creation.
            private set
            {
            }
        }

        /// <summary>
        /// Handlers get this NotificationCenter as sender and the broadcast
        /// DataResult&lt;MessageResult&gt; as e, which they must cast to read the message.
        /// </summary>
        public delegate void OnReceived(object sender, EventArgs e);

        public event OnReceived OnMessageReceived;

        private void InitNotification()
        {
            // The subscription is made before the platform Init, so messages broadcast once the
            // platform is initialized already have a handler.
            InitMessageCenter();
            IPushNotification nc = DependencyService.Get<IPushNotification>();
            nc.Init();
        }

        public DataResult<string> GetToken()
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.GetToken();
        }

        public DataResult<string> CreateTopic(string name)
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.CreateTopic(name);

        }

        public DataResult<string> UnSubscribeTopic(string name)
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.UnSubscribeTopic(name);
        }

        public DataResult<string> IsPlayServicesAvailable()
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.IsPlayServicesAvailable();
        }

        public DataResult<string> CreateNotificationChannel(string channelId, string name, string description)
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.CreateNotificationChannel(channelId, name, description);
        }

        public DataResult<string> DeleteNotificationChannel(string channelId)
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.DeleteNotificationChannel(channelId);
        }

        public DataResult<string> GetAppName()
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.GetAppName();
        }

        public DataResult<string> GetBuildNumber()
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.GetBuildNumber();
        }

        public DataResult<string> GetAppVersion()
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.GetAppVersion();
        }

        public DataResult<string> GetDeviceType()
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.GetDeviceType();
        }
        
        #region Private function

        private void InitMessageCenter()
        {
            try
            {
                // The sender type is string, and FCM_MESSAGE_RECEIVED serves as both the
                // subscriber object and the message name; a null source accepts any sender. The
                // payload is itself an EventArgs, so it is passed to handlers as is. An exception
                // while subscribing is caught and ignored, and then the event is never raised.
                MessagingCenter.Subscribe<string, DataResult<MessageResult>>(Const.FCM_MESSAGE_RECEIVED, Const.FCM_MESSAGE_RECEIVED, (sender, agrs) =>
                {
                    OnMessageReceived?.Invoke(this, agrs);
                }, null);
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
