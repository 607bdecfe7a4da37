/*
 * A start or resume page that checks connectivity before doing anything else. When offline it
 * shows a one-button error popup whose OK closes the popup and checks again, repeating until a
 * connection exists. When online it loads local data through LoginService, attempts auto-login and
 * replaces the application's main page with the page type the service picks, or with LoginPage if
 * it picks none. Only the two-argument constructor starts this sequence. The parameterless one
 * just loads the XAML.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuaviVex.CustomControlLib;
using QuaviVex.EventManagerLib;
using QuaviVex.ResourcesManager;
using QuaviVex.CustomValidationLib;
using QuaviVex.SystemManager;

using tougou_core.Common.Constants;
using tougou_core.Common.Helpers;
using tougou_core.Models;
using tougou_core.Services;

using Plugin.FirebasePushNotification;

namespace tougou_core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        /// <summary>
        /// Passed to LoginService.LoadLocalData. Only the two-argument constructor sets it.
        /// </summary>
        private bool _isResumeApp = false;

        public LoadingPage()
        {
            InitializeComponent();
        }

        private void networkErrorConfirm(object sender, EventArgs e)
        {
            checkNetwork();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The listener is registered only while the page is visible and removed in
            // OnDisappearing, so the network-error event cannot restart the check after the page
            // is gone.
            EventManager.Listen("event_network_error_ok", networkErrorConfirm, null);

            if (Device.RuntimePlatform == Device.iOS) {
                img.IsVisible = true;
                imgLogo.IsVisible = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            EventManager.StopListen("event_network_error_ok", null);
        }

        public LoadingPage(string loadingText, bool isResumeApp)
        {
            InitializeComponent();

            _isResumeApp = isResumeApp;
            // Created before checkNetwork, which may open a popup through
            // MasterPageView.PopupView.
            new MasterPageView.PopupView(layout);
            checkNetwork();
        }

        private async void checkNetwork()
        {
            if (!AppConst.IsNetworkConnected)
            {
                // The popup is built and opened on the main thread because it changes the UI.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Command OkClick = new Command(() =>
                    {
                        MasterPageView.PopupView.ClosePopups();
                        // Re-running the check after closing the popup is what makes the offline
                        // state loop until connectivity returns.
                        checkNetwork();
                    });
                    MasterPageView.PopupView.Popup = new MasterPageView.PopupModel
                    {
                        ShowHeader = false,
                        Message = LanguageHelper.GetString("通信エラーが発生しました。お手数ですが通信環境の良いところで再度お試しください。", true),
                        ButtonCenter = new MasterPageView.ButtonPopUp
                        {
                            Text = "はい",
                            Visible = true,
                            Command = OkClick
                        }
                    };
                    await MasterPageView.PopupView.OpenPopups(false);
                });
            }
            else
            {
                await AutoLoginTaskAsync();
            }
        }

        private async Task AutoLoginTaskAsync()
        {
            // Order matters: local data is loaded before AutoLogin, and GetNextPage is read only
            // after AutoLogin completes.
            LoginService ls = new LoginService();
            ls.LoadLocalData(_isResumeApp);
            await ls.AutoLogin();
            Type nextpage = ls.GetNextPage();
            // CreateInstance needs a public parameterless constructor, and the cast throws if the
            // type is not a ContentPage.
            if (nextpage != null)
                Application.Current.MainPage = (ContentPage)Activator.CreateInstance(nextpage);
            else Application.Current.MainPage = new LoginPage();
        }
    }
}
