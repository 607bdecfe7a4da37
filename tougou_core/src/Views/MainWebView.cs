using System;
using QuaviVex.EventManagerLib;
using QuaviVex.HybridWebViewLib;
using tougou_core.Models.CustomEventArgs;
using Xamarin.Forms;

namespace tougou_core.Views
{
    /// <summary>
    /// The web view of the main page. The page calls the app through the functions registered here,
    /// which raise the app's events on the main thread.
    /// </summary>
    public class MainWebView : HybridWebView
    {
        public MainWebView()
        {
            RegisterAction(openSubWebView);
            RegisterAction(openForgetPassword);
            RegisterAction(setHomeUrl);
            RegisterAction(hideHomeIcon);
            RegisterAction(showHomeIcon);
        }

        void openSubWebView(string url) => Raise("GoToSubWebViewPage", new SubWebViewArgs { Url = url });

        void openForgetPassword(string data) => Raise("GoToForgetPasswordPage", EventArgs.Empty);

        void setHomeUrl(string url) => Raise("event_set_home_url", new HomeUrlEventArgs { Url = url });

        void hideHomeIcon(string data) => Raise("MenuHiddenIconHome", EventArgs.Empty);

        void showHomeIcon(string data) => Raise("MenuShowIconHome", EventArgs.Empty);

        void Raise(string eventName, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(() => EventManager.Dispatch(eventName, this, args));
        }
    }
}
