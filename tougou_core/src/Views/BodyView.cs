using System;
using System.Collections.Generic;
using QuaviVex.EventManagerLib;
using QuaviVex.HybridWebViewLib;
using tougou_core.Common.Constants;
using tougou_core.Common.Helpers;
using tougou_core.Config;
using tougou_core.Models;
using tougou_core.Views.MasterPageView;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace tougou_core.Views
{
    /// <summary>
    /// The body of the main page: the header, the web view opened with the login token, and the side
    /// menu that slides in over them.
    /// </summary>
    public class BodyView : ContentView
    {
        readonly AbsoluteLayout layout = new AbsoluteLayout();
        readonly MainWebView webView = new MainWebView();
        readonly MenuView menuView = new MenuView();
        readonly Grid menuGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
        readonly StackLayout overlay = new StackLayout { Opacity = 0, BackgroundColor = Color.Black };
        readonly double width = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

        public BodyView() : this(Configuration.AppSetting.Config.topPageUrl)
        {
        }

        public BodyView(string url)
        {
            var page = new StackLayout { Spacing = 0, Children = { new HeaderView(), webView } };
            webView.VerticalOptions = LayoutOptions.FillAndExpand;
            webView.UserAgentString = " Mobile member_app";
            // The first page gets the token as a cookie, the pages after it as a header.
            var config = Configuration.AppSetting.Config;
            webView.SetCookiesSetting(new List<CookieWebview> { new CookieWebview(config.certificateKey, AppConst.CERTIFICATE_KEY_VALUE) });
            webView.SetHeader(config.domain == "ForU"
                ? new Dictionary<string, string> { ["Authorization"] = "Bearer " + AppConst.CERTIFICATE_KEY_VALUE }
                : new Dictionary<string, string> { ["Authorization"] = AppSetting.HEADER_AUTHORIZATION_VALUE, [config.headerJwtokenKey] = AppConst.CERTIFICATE_KEY_VALUE });
            Load(url);

            // Two star columns at 1:3: the dim overlay takes the left quarter and the menu the rest.
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => HideMenu();
            overlay.GestureRecognizers.Add(tap);
            menuGrid.Children.Add(overlay, 0, 0);
            menuGrid.Children.Add(menuView, 1, 0);
            menuGrid.TranslationX = width;
            foreach (var view in new View[] { page, menuGrid })
            {
                AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
                layout.Children.Add(view);
            }
            Content = layout;
            new PopupView(layout);

            // The newest body takes over the events, so a body left behind loads nothing.
            Listen(AppConst.EVENT_WEB_VIEW_LOAD, (s, e) => Load(((MenuEventArgs)e).Items.Url), null);
            Listen("WebviewLoadScript", (s, e) => webView.Eval(((MenuEventArgs)e).Items.Script), "WebviewLoadScript");
            Listen("HomePage", (s, e) => Load(Configuration.AppSetting.Config.topPageUrl), "HomePage");
        }

        static void Listen(string eventName, EventHandler handler, object owner)
        {
            EventManager.StopListen(eventName, owner);
            EventManager.Listen(eventName, handler, owner);
        }

        /// <summary>Opens a path of the current domain's site, or an absolute address.</summary>
        void Load(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            webView.Source = AddressOf(url);
        }

        /// <summary>The address that a path of the current domain's site, or an absolute address, opens.</summary>
        public static string AddressOf(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute) ? url : Configuration.AppSetting.Config.baseUrl + url;
        }

        public MainWebView GetMainWebView()
        {
            return webView;
        }

        /// <summary>
        /// Loads the menu and slides it in; when no menu can be had, its notice is shown instead.
        /// </summary>
        public async void ShowMenu()
        {
            MenuViewModel.DataReturn = null;
            await menuView.getDataMenu();
            Device.BeginInvokeOnMainThread(async () =>
            {
                var notice = MenuViewModel.DataReturn;
                if (notice != null)
                {
                    PopupView.Popup = new PopupModel
                    {
                        Notice = LanguageHelper.GetString(notice.title, true),
                        Message = LanguageHelper.GetString(notice.detail, true),
                        ButtonCenter = new ButtonPopUp { Text = "はい", Visible = true, Command = new Command(PopupView.ClosePopups) }
                    };
                    await PopupView.OpenPopups(false);
                    return;
                }
                menuView.LoadListView();
                await menuGrid.TranslateTo(0, 0, 350);
                await overlay.FadeTo(0.3, 150);
            });
        }

        public void HideMenu()
        {
            menuGrid.TranslateTo(width, 0, 250, null);
            overlay.Opacity = 0;
        }
    }
}
