/*
 * Android services registered for the Xamarin.Forms DependencyService. AndroidNetwork turns
 * Xamarin.Essentials connectivity events into MessagingCenter messages while detection runs.
 * AndroidDeviceInfo keeps one generated id in shared preferences. AndroidNotificationManager
 * builds a MainActivity intent, with the url when there is one, and hands it to
 * DisplayNotification.
 */
using System;
using Android.Content;
using QuaviVex.ServiceAndPermissionLib;
using tougou_core.Services;
using Tougou_Core.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace tougou_core.Droid.Services
{
    /// <summary>
    /// Sends each connectivity change as Network.ON_NETWORK_CHANGED while detection runs.
    /// </summary>
    public class AndroidNetwork : INetwork
    {
        public void StartDetectNetwork()
        {
            // Removing first means repeated starts leave only one handler attached.
            Connectivity.ConnectivityChanged -= OnChanged;
            Connectivity.ConnectivityChanged += OnChanged;
        }

        public void StopDetectNetwork()
        {
            Connectivity.ConnectivityChanged -= OnChanged;
        }

        public bool IsNetworkAvailable()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        void OnChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only full internet access counts as connected; limited or local access counts as
            // disconnected, and TypeName is "WIFI" whenever connected, whatever the actual
            // network.
            var connected = e.NetworkAccess == NetworkAccess.Internet;
            MessagingCenter.Send(Xamarin.Forms.Application.Current, Network.ON_NETWORK_CHANGED, new Network.DataResult
            {
                IsAvailable = connected,
                IsConnected = connected,
                IsConnectedOrConnecting = connected,
                TypeName = connected ? "WIFI" : "NONE",
                Reason = e.NetworkAccess.ToString()
            });
        }
    }

    /// <summary>
    /// A random id made at the first call and kept in the app's preferences.
    /// </summary>
    public class AndroidDeviceInfo : IDeviceInfo
    {
        public string GetDeviceID()
        {
            var preferences = Android.App.Application.Context.GetSharedPreferences("DeviceInfo", FileCreationMode.Private);
            var id = preferences.GetString("device_id", null);
            if (id == null)
            {
                id = Guid.NewGuid().ToString("N");
                // Apply writes in the background, but later reads in this process already see the
                // new id.
                preferences.Edit().PutString("device_id", id).Apply();
            }
            return id;
        }
    }

    public class AndroidNotificationManager : INotificationManager
    {
        public void DisplayNotification(string title, string body, string url)
        {
            var context = Android.App.Application.Context;
            var intent = new Intent(context, typeof(MainActivity));
            // With a null or empty url the intent carries no url extra.
            if (!string.IsNullOrEmpty(url))
            {
                intent.PutExtra("url", url);
            }
            Common.Helpers.DisplayNotification.Create(context, title, body, Resource.Mipmap.icon, intent);
        }
    }
}
