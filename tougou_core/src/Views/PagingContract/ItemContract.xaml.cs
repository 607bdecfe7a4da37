/*
 * Lets a contract-list item switch the app to a chosen deal. A button tap passes the button's
 * CommandParameter as the deal number to PagingContractViewModel.SetDealAsync, with loading-bar
 * start and stop events dispatched through EventManager around the work. An error result or empty
 * data stops the loading bar and shows a one-button popup. On success the returned token is stored
 * in memory and in LocalStorage, and the deal number is saved. Listeners for a fixed set of events
 * are then removed, and the main page is replaced with MasterPage.
 */
using QuaviVex.EventManagerLib;
using QuaviVex.LocalStorageLib;
using System;
using tougou_core.Common.Constants;
using tougou_core.Common.Helpers;
using tougou_core.Config;
using tougou_core.Models;
using tougou_core.Models.APIsResponse;
using tougou_core.ViewModels;
using tougou_core.Views.MasterPageView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Frame = Xamarin.Forms.Frame;
using Label = Xamarin.Forms.Label;
using ScrollView = Xamarin.Forms.ScrollView;
using StackLayout = Xamarin.Forms.StackLayout;

namespace tougou_core.Views.PagingContract
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemContract : ContentView
    {
        /// <summary>
        /// Each item view builds its own view model in the constructor, and setDeal uses it.
        /// </summary>
        PagingContractViewModel viewModel;
        public ItemContract()
        {
            InitializeComponent();
            viewModel = new PagingContractViewModel();
        }

        private async void ItemButtonClick(object sender, EventArgs e)
        {
            Button button = sender as Button;

            this.dispatchStartLoadingBar();

            // A null CommandParameter gives a null dealno, so the empty check below handles both a
            // missing and a blank parameter.
            var dealno = button.CommandParameter?.ToString();

            if (string.IsNullOrEmpty(dealno))
            {
                this.dispatchStopLoadingBar();
                return;
            }

            // The loading bar started above is stopped inside setDeal on each failure branch.
            await this.setDeal(dealno);

        }

        private void dispatchStartLoadingBar()
        {
            EventManager.Dispatch("EventStartLoadingBar", this, null);
        }
        private void dispatchStopLoadingBar()
        {
            EventManager.Dispatch("EventStopLoadingBar", this, null);
        }

        /// <summary>
        /// Has three outcomes: an error result, a result with null data, or a ForUSetDealResponse
        /// whose token is persisted before navigation.
        /// </summary>
        private async System.Threading.Tasks.Task setDeal(string dealno)
        {
            if (string.IsNullOrEmpty(dealno))
            {
                this.dispatchStopLoadingBar();
                return;
            }

            var resultSetDeal = await this.viewModel.SetDealAsync(dealno);
            // On error the data result is read as an ErrorMessage. A popup appears only when its
            // Message is non-empty; otherwise the method returns after stopping the loading bar.
            if (resultSetDeal.GetError())
            {
                this.dispatchStopLoadingBar();
                var message = resultSetDeal.GetDataResult() as ErrorMessage;
                if (!string.IsNullOrEmpty(message.Message))
                {
                    // The popup's single centered button just closes the popups.
                    Command OkClick = new Command(() => { MasterPageView.PopupView.ClosePopups(); });

                    PopupView.Popup = new PopupModel()
                    {
                        ShowHeader = false,
                        Message = LanguageHelper.GetString(message.Message),
                        ButtonCenter = new ButtonPopUp()
                        {
                            Text = "はい",
                            Visible = true,
                            Command = OkClick
                        }
                    };
                    await PopupView.OpenPopups();
                }
                return;
            }

            // A result with no error but null data shows a fixed, localized message instead.
            if (resultSetDeal.GetDataResult() == null)
            {
                this.dispatchStopLoadingBar();
                Command OkClick = new Command(() => { MasterPageView.PopupView.ClosePopups(); });

                PopupView.Popup = new PopupModel()
                {
                    ShowHeader = false,
                    Message = LanguageHelper.GetString("現在使用できません しばらくしてから操作を再開してください。"),
                    ButtonCenter = new ButtonPopUp()
                    {
                        Text = "はい",
                        Visible = true,
                        Command = OkClick
                    }
                };
                await PopupView.OpenPopups();
                return;
            }

            var setDealResponse = resultSetDeal.GetDataResult() as ForUSetDealResponse;
            // The token is kept in AppConst for the running session and also written under the
            // "certificate" key. The "is_set_deal" entry is then deleted.
            AppConst.CERTIFICATE_KEY_VALUE = setDealResponse.Token;

            var localStorage = new LocalStorage();
            var SaveLocalStorageData = new Data();

            SaveLocalStorageData.Key = "certificate";
            SaveLocalStorageData.Value = setDealResponse.Token;
            localStorage.Update(SaveLocalStorageData);
            localStorage.Delete("is_set_deal");

            this.SaveDealNoToLocalStorage(dealno);
            // Listeners are removed before MainPage is replaced, while the current page tree is
            // still in place.
            DestroyListenerEvent();

            Application.Current.MainPage = new MasterPage();
        }

        /// <summary>
        /// Most event names are stopped with a null second argument. The three menu events pass
        /// their own name as the second argument.
        /// </summary>
        private void DestroyListenerEvent()
        {
            EventManager.StopListen("EventStartLoadingBar", null);
            EventManager.StopListen("EventStopLoadingBar", null);
            EventManager.StopListen("EventGoToPrevListContract", null);
            EventManager.StopListen("EventGoToNextListContract", null);
            EventManager.StopListen("EventActiveButtonPrevNext", null);
            EventManager.StopListen("EventSetHeaderText", null);
            EventManager.StopListen("EventSetFooterText", null);
            EventManager.StopListen("ShowMenu", "ShowMenu");
            EventManager.StopListen("CloseMenu", "CloseMenu");
            EventManager.StopListen("MenuTapEvent", "MenuTapEvent");
            EventManager.StopListen("WebviewLoad", null);
            EventManager.StopListen("MenuHiddenIconHome", null);
            EventManager.StopListen("MenuShowIconHome", null);
            EventManager.StopListen("GoToLoginPage", null);
            EventManager.StopListen("GoToForgetPasswordPage", null);
            EventManager.StopListen("GoToSubWebViewPage", null);
        }

        private void SaveDealNoToLocalStorage(string dealno)
        {
            LocalStorage localStorage = new LocalStorage();
            // The deal number is held in AppSetting in memory and also stored under "contractno".
            AppSetting.LOGIN_DEAL_NO = dealno;

            // Any existing "contractno" entry is deleted first, and then the new value is added.
            localStorage.Delete("contractno");
            Data SaveLocalStorageData = new Data();
            SaveLocalStorageData.Key = "contractno";
            SaveLocalStorageData.Value = dealno;

            localStorage.Add(SaveLocalStorageData);
        }

    }
}
