/*
 * Wraps a platform-specific INetwork implementation, obtained through DependencyService, and turns
 * network-change messages into enable and disable events. StartDetectNetwork subscribes to the
 * ON_NETWORK_CHANGED message sent from Application.Current. Each message payload is stored in
 * Data, and one of the two events is raised according to IsConnectedOrConnecting. It then starts
 * platform detection. StopDetectNetwork removes the subscription and stops the platform detection.
 * A single shared instance, created lazily, is exposed through Instance.
 */
using System;
using Xamarin.Forms;

namespace QuaviVex.ServiceAndPermissionLib
{
    public class Network
    {
        private static Network _instance;

        public static Network Instance
        {
            get
            {
                // Created on first access; later reads return the same object.
                if (_instance == null)
                {
                    _instance = new Network();
                }

                return _instance;
            }
            private set { }
        }

        public delegate void OnNetworkEnable(object sender, EventArgs eventArgs);

        public delegate void OnNetworkDisable(object sender, EventArgs eventArgs);

        public static readonly string ON_NETWORK_CHANGED = "onnetworkchanged";

        public event OnNetworkEnable OnNetworkEnableEvent;
        public event OnNetworkDisable OnNetworkDisableEvent;
        public DataResult Data { get; private set; }

        public void StartDetectNetwork()
        {
            // Removing any earlier subscription first means repeated calls do not register the
            // handler twice, so each message raises only one event.
            MessagingCenter.Unsubscribe<Application, Network.DataResult>(Application.Current,
                ON_NETWORK_CHANGED);

            MessagingCenter.Subscribe<Application, Network.DataResult>(
                Application.Current,
                ON_NETWORK_CHANGED,
                (Application sender, Network.DataResult agrs) =>
                {
                    Data = agrs;

                    // A link that is still connecting counts as enabled, so it raises the enable
                    // event rather than the disable one.
                    if (Data.IsConnectedOrConnecting)
                    {
                        OnNetworkEnableEvent?.Invoke(this, agrs);
                    }
                    else
                    {
                        OnNetworkDisableEvent?.Invoke(this, agrs);
                    }
                });

            // Platform detection is started only after the handler is registered.
            DependencyService.Get<INetwork>().StartDetectNetwork();
        }

        public void StopDetectNetwork()
        {
            MessagingCenter.Unsubscribe<Application, Network.DataResult>(Application.Current,
                ON_NETWORK_CHANGED);

            DependencyService.Get<INetwork>().StopDetectNetwork();
        }

        public bool IsNetworkAvailable()
        {
            // Asks the platform directly instead of reading Data, which only holds the last
            // received message and stays null until one arrives.
            return DependencyService.Get<INetwork>().IsNetworkAvailable();
        }

        public class DataResult : EventArgs
        {
            public string ExtraInfo;
            public bool IsAvailable;
            public bool IsConnected;
            public bool IsConnectedOrConnecting;
            public bool IsFailover;
            public bool IsRoaming;
            public string Reason;
            public string SubtypeName;
            public string TypeName;
        }
    }
}
