/*
 * Page that takes a customer number and, on submit, asks the view model for a URL, opens it with
 * the system launcher and then returns to the login page. The isForgetUsername flag given to the
 * constructor is passed on to the view model with each submit. The entry, both buttons and the
 * instruction label's tap are turned off while a submit runs and turned back on when it ends. On
 * failure a one-button popup shows a message, and the hardware back button is ignored.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;
using tougou_core.ViewModels;
using tougou_core.Common.Helpers;
using tougou_core.Common.Constants;
using QuaviVex.CustomControlLib;
using tougou_core.Views.MasterPageView;
using Xamarin.Essentials;

namespace tougou_core.Views
{ 

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : ContentPage
    {
        ResetPasswordViewModel viewModel;
        public Boolean isForgetUsername { get; set; }
        string _errorMessage { get; set; }
        string _targetedURL { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On iOS, when AppConst.IS_IOS_VER_10 is set the page uses a fixed padding from
            // AppConst; otherwise it turns on the platform safe-area setting.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (AppConst.IS_IOS_VER_10)
                {
                    Padding = AppConst.SAFE_INSETS;
                }
                else
                {
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                }
            }

        }

        public ResetPasswordPage(Boolean _isForgetUsername)
        {
            InitializeComponent();
            // Built on this page's layout before any popup is shown; the instance isn't kept, and
            // later code uses PopupView's static members.
            new PopupView(layout);
            BindingContext = viewModel = new ResetPasswordViewModel();

            isForgetUsername = _isForgetUsername;

            this._enablePageComponents();
        }

        private async void _clickSubmitButton(object sender, EventArgs e)
        {
            _errorMessage = "";
            this._disablePageComponents();

            // A null or empty URL counts as failure, and the message then depends on whether the
            // customer number entry was left blank.
            _targetedURL = viewModel.ProcessResetPasssword(isForgetUsername);
            if (!string.IsNullOrEmpty(_targetedURL))
            {
                await Launcher.OpenAsync(_targetedURL);
                this._enablePageComponents();
                // Setting MainPage replaces the root page, so this page is not kept behind the
                // login page.
                App.Current.MainPage = new LoginPage();
            }
            else
            {
                if (string.IsNullOrEmpty(CustomerNoEntry.Text))
                    _errorMessage = "お客様番号を入力してください。";
                else
                    _errorMessage = "お客様番号が確認できません。";
            }

            // Only the failure branch sets a message, so a successful submit shows no popup.
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                Command OkClick = new Command(() =>
                {
                    PopupView.ClosePopups();
                });

                PopupView.Popup = new PopupModel()
                {
                    ShowHeader = false,
                    Message = LanguageHelper.GetString(_errorMessage, true),
                    ButtonCenter = new ButtonPopUp() { Text = "はい", Visible = true, Command = OkClick },
                };

                await PopupView.OpenPopups(false);
                // The controls stay disabled until the popup task has finished.
                this._enablePageComponents();
            }
        }
        private void _cLickBackButton(object sender, EventArgs e)
        {
            App.Current.MainPage = new LoginPage();
        }

        private void _enablePageComponents()
        {
            CustomerNoEntry.IsEnabled = true;
            SubmitButton.IsEnabled = true;
            BackButton.IsEnabled = true;
            // The tap handler is registered again on each enable, since _disablePageComponents
            // removes it.
            LabelInstruction.EnableTouch(_displayPopUpInstruction);
        }

        private void _disablePageComponents()
        {
            CustomerNoEntry.IsEnabled = false;
            SubmitButton.IsEnabled = false;
            BackButton.IsEnabled = false;
            LabelInstruction.DisableTouch();
        }

        private async void _displayPopUpInstruction(object sender, EventArgs e)
        {
            // Touch is off while the modal opens so that repeated taps don't push more pages, and
            // it is turned back on after a 50 ms delay.
            LabelInstruction.DisableTouch();
            await this.Navigation.PushModalAsync(new ForgetPasswordInfoModalPage());
            await Task.Delay(50);
            LabelInstruction.EnableTouch(_displayPopUpInstruction);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page can only be left
            // through the buttons.
            return true;
        }
    }
}
