/*
 * Runs the login screen. The constructor builds the view model, restores a remembered user name
 * from local storage and wires the login button tap. Each appearance and each "app_resume" event
 * re-runs the version check. A tap disables the inputs, shows the loading overlay and awaits the
 * view model's login. On failure it shows an error popup and re-enables the inputs; on success it
 * stores the login date and the remember-credentials choice, then replaces the app's main page
 * with the page type the view model chooses.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using tougou_core.Views.MasterPageView;
using tougou_core.Common;
using tougou_core.Common.Constants;
using tougou_core.Common.Helpers;
using QuaviVex.LocalStorageLib;
using tougou_core.ViewModels;
using tougou_core.Config;
using QuaviVex.EventManagerLib;
using QuaviVex.CustomControlLib;
using QuaviVex.SystemManager;

namespace tougou_core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// The view model is also the page's BindingContext, and it carries the login result and
        /// checkbox state between the handlers below.
        /// </summary>
        LoginViewModel viewModel;
        QuaviVex.LocalStorageLib.LocalStorage localStorage;
        private string _appCurrentVersion;
        public LoginPage()
        {
            InitializeComponent();

            // Page setup sets bindings, entry text and gesture recognizers, so it runs here on the
            // thread that creates the page.
            initData();

            // Xamarin.Essentials reports the display height in pixels, and that value is requested
            // as the height of the root layout.
            layout.HeightRequest = DeviceDisplay.MainDisplayInfo.Height;

            // Any earlier "app_resume" listener is removed before this page's handler is
            // registered, so a resume runs this page's checkUpdateVersion.
            EventManager.StopListen("app_resume");
            EventManager.Listen("app_resume", checkUpdateVersion);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On iOS, the fixed AppConst.SAFE_INSETS padding is used when AppConst.IS_IOS_VER_10
            // is set; otherwise the platform safe-area option is turned on.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                if (AppConst.IS_IOS_VER_10)
                {
                    // IOSの場合は、ステータスバーとキーボード部は、処理しない
                    Padding = AppConst.SAFE_INSETS;
                }
                else 
                {
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                }
            }

            // This runs on every appearance, not only the first, with null arguments standing in
            // for the event sender and args.
            checkUpdateVersion(null, null);
        }
        private void checkUpdateVersion(object sender, EventArgs e)
        {
            // A new VersionViewModel is built on each call and handed the stored
            // AppSetting.Version_Api_Response.
            VersionViewModel versionViewModel = new VersionViewModel();
            versionViewModel.UpdateVesion(tougou_core.Config.AppSetting.Version_Api_Response);
        }

        private void initData()
        {
            localStorage = new LocalStorage();
            _appCurrentVersion = new SystemManager().CurrentVersion;

            new PopupView(layout);
            BindingContext = viewModel = new LoginViewModel();
            _enablePageComponents();
            viewModel.CurrentCheckboxValue = false;

            // Load is used here as an existence test: ErrorCode 0 means the remember flag is
            // stored, so the saved user name is restored and the checkbox starts checked.
            localStorage.Load("is_remember_credentials");
            if (localStorage.ErrorCode == 0)
            {
                localStorage.Load("username");
                UserNameEntry.Text = localStorage.Result.Value.ToString();
                viewModel.CurrentCheckboxValue = true;
            }

            LabelAppCurrentVersion.Text = _appCurrentVersion;

            // The button's tap is wired through a gesture recognizer, and that recognizer is what
            // starts the login.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                LoginButton_Clicked();
            };
            LoginButton.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private async void LoginButton_Clicked()
        {
            // The overlay is shown and the inputs are locked before the await, so a second tap
            // cannot start another login while one is running.
            startLoadingBar();
            _disablePageComponents();
            await viewModel.ProcessLogin();
            if (viewModel.GetResultError())
            {
                ErrorMessage objData = viewModel.GetErrorMessage();
                if (!string.IsNullOrEmpty(objData.Message))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Command OkClick = new Command(() => {
                            PopupView.ClosePopups();
                            // Error code "2" ends the process on Android; on other platforms the
                            // OK button only closes the popup.
                            if (viewModel.GetErrorCode() == "2")
                            {
                                // close app
                                if (Device.RuntimePlatform == Device.Android)
                                    DependencyService.Get<ISystem>().KillProcess();
                            }
                        });

                        PopupView.Popup = new PopupModel()
                        {
                            ShowHeader = false,
                            Message = LanguageHelper.GetString(objData.Message),
                            ButtonCenter = new ButtonPopUp()
                            {
                                Text = "はい",
                                Visible = true,
                                Command = OkClick
                            }
                        };
                        await PopupView.OpenPopups(false);
                    });
                }
                // The popup is only queued on the main thread, so the inputs are re-enabled
                // without waiting for the user to dismiss it.
                _enablePageComponents();
                // check is lock
                if (viewModel.CheckLoginIDLocked())
                {
                    await Launcher.OpenAsync("https://mypage.example/mypage/authenticate/forget_password");
                }
            }
            else
            {
                viewModel.DeleteOldDataLogin();
                viewModel.SaveNewDataLogin();
                
                QuaviVex.LocalStorageLib.Data data = new QuaviVex.LocalStorageLib.Data();
                // Load again only tests whether the key exists: a nonzero ErrorCode leads to Add,
                // otherwise Update. The stored value is today's date as a short date string in the
                // current culture.
                localStorage.Load("CurrentTimeLogin");
                data.Key = "CurrentTimeLogin";
                data.Value = DateTime.Now.ToShortDateString();

                if(localStorage.ErrorCode != 0)
                {
                    localStorage.Add(data);
                }
                else
                {
                    localStorage.Update(data);
                }

                // The remember choice is read from whether the checked-box image is visible,
                // compared as the string "True". If it is hidden, the stored user name and flag
                // are deleted; if it is shown, the flag is saved as "True".
                if (!checkbox_is_checked.IsVisible.ToString().Equals(true.ToString()))
                {
                    localStorage.Delete("username");
                    localStorage.Delete("is_remember_credentials");
                }
                else
                {
                    viewModel.SaveDataLocalStorage("is_remember_credentials", checkbox_is_checked.IsVisible.ToString());
                }
                // is_set_deal is reset to "False" only when the next page is PagingPage.
                if (viewModel.GetNextPage() == typeof(PagingPage))
                {
                    viewModel.SaveDataLocalStorage(
                        "is_set_deal", 
                        false.ToString());
                }

                // The "GoToLoginPage" listener is removed before the page is swapped. The next
                // page is built with its parameterless constructor and must be a ContentPage for
                // the cast to succeed.
                EventManager.StopListen("GoToLoginPage");
                Application.Current.MainPage = (ContentPage)Activator.CreateInstance(viewModel.GetNextPage());
            }
            // This runs after both branches, so the overlay is hidden after a failure and after a
            // success.
            stopLoadingBar();
        }
        public void ShowPass(object sender, EventArgs args)
        {
            // The icon is set for the state after the toggle below: eye_close.png when the
            // password becomes readable, eye.png when it is masked again.
            if (PasswordEntry.IsPassword)
            {
                ImgIconEye.Source = "eye_close.png";
            }
            else
            {
                ImgIconEye.Source = "eye.png";
            }
            PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        }
        void startLoadingBar()
        {
            // The overlay changes are posted to the main thread because these helpers are also
            // called after an await in LoginButton_Clicked.
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = true;
                activityIndicator.IsRunning = true;
                // Raising loadingLayout above its sibling views puts the overlay on top of the
                // form while a login runs.
                layout.RaiseChild(loadingLayout);
            });
        }

        void stopLoadingBar()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
                layout.LowerChild(loadingLayout);
            });
        }
        private void _enablePageComponents()
        {
            PasswordEntry.IsEnabled = true;
            UserNameEntry.IsEnabled = true;
            LoginButton.IsEnabled = true;
            // The bright colour marks the button as active, and its pale counterpart in
            // _disablePageComponents marks it as disabled.
            LoginButton.BackgroundColor = Color.FromHex("#FBD025");
            // The label and both checkbox images share one handler, so a tap on any of them
            // toggles the same value.
            label_check_remember_credentials.EnableTouch(_tabCheckboxRememberCredentials);
            checkbox_unchecked.EnableTouch(_tabCheckboxRememberCredentials);
            checkbox_is_checked.EnableTouch(_tabCheckboxRememberCredentials);
            LabelForgetUsername.EnableTouch(_tabLinkForgetUserName);
            LabelForgetPassword.EnableTouch(_tabLinkForgetPassword);
        }

        private void _disablePageComponents()
        {
            PasswordEntry.IsEnabled = false;
            UserNameEntry.IsEnabled = false;
            LoginButton.IsEnabled = false;
            LoginButton.BackgroundColor = Color.FromHex("#FAE9A5");
            label_check_remember_credentials.DisableTouch();
            checkbox_unchecked.DisableTouch();
            checkbox_is_checked.DisableTouch();
            LabelForgetUsername.DisableTouch();
            LabelForgetPassword.DisableTouch();
        }
        // forget username
        private void _tabLinkForgetUserName(object s, EventArgs e)
        {
            Application.Current.MainPage = new ResetPasswordPage(true);
        }
        // forget password
        private void _tabLinkForgetPassword(object s, EventArgs e)
        {
            Application.Current.MainPage = new ResetPasswordPage(false);
        }

        // checkbox remember_credentials
        private void _tabCheckboxRememberCredentials(object s, EventArgs e)
        {
            // The new value comes from the view model's SetCheckboxValue, which this assignment
            // copies into CurrentCheckboxValue.
            viewModel.CurrentCheckboxValue = viewModel.SetCheckboxValue;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so it cannot leave the login page.
            return true;
        }
    }
}
