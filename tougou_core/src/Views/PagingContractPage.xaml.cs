/*
 * Shows a paged list of deals that PagingContractViewModel fetches, with a loading overlay, a
 * slide-in side menu that offers logout, and a logout that clears stored credentials. The
 * constructor drops paging listeners left by an earlier list and registers its own. It then loads
 * page 1 on the main thread and dispatches the prev/next button state. Prev/next events reload a
 * page through createSourceListView, which also pushes the range text to the header and footer.
 * The fields pagecnt and maxpage carry the current and last page between these handlers. Any load
 * error shows a popup and then logs out.
 */
using QuaviVex.EventManagerLib;
using tougou_core.Config;
using tougou_core.Models;
using tougou_core.Services;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using QuaviVex.ResourcesManager;
using QuaviVex.LocalStorageLib;
using tougou_core.Common.Utils;
using tougou_core.Common.Constants;
using tougou_core.Common.Helpers;

namespace tougou_core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagingPage : ContentPage
    {
        protected override void OnDisappearing()
        {
            // The menu listeners are owned by this page, so they are dropped while it is hidden
            // and added again in OnAppearing.
            EventManager.StopListen("MenuTapEvent", this);
            EventManager.StopListen("CloseMenu", this);
            base.OnDisappearing();
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
            if (Device.RuntimePlatform == "iOS")
            {
                // With the IS_IOS_VER_10 flag set, fixed insets are applied as padding; otherwise
                // the page uses the platform's own safe-area setting.
                if (AppConst.IS_IOS_VER_10)
                {
                    this.Padding = AppConst.SAFE_INSETS;
                }
                else
                {
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<iOS>(), true);
                }
            }
            EventManager.StopListen("MenuTapEvent", "MenuTapEvent");
            // Menu taps and close requests only reach this page while it is showing, because
            // OnDisappearing removes these two listeners.
            EventManager.Listen("MenuTapEvent", myHandleMenuTapAsync, this);
            EventManager.Listen("CloseMenu", myHandleCloseMenu, this);
        }

        private void myHandleCloseMenu(object sender, EventArgs e) {
            HideMenu();
        }
        private ViewModels.PagingContractViewModel viewModel;
        private int pagecnt;
        private int maxpage;
        private StackLayout mask;
        private ActivityIndicator activity;
        private StackLayout Mask_Loading;
        private Grid MenuGridView;
        public PagingPage()
        {
            // This list takes over the paging events from any list left behind, such as one whose
            // session was logged out.
            foreach (var eventName in new[] { "EventStartLoadingBar", "EventStopLoadingBar", "EventGoToPrevListContract", "EventGoToNextListContract",
                "EventActiveButtonPrevNext", "EventSetHeaderText", "EventSetFooterText" })
            {
                // The null owner matches the one registerListenerEvent uses when it adds these
                // listeners.
                EventManager.StopListen(eventName, null);
            }
            InitializeComponent();
            registerListenerEvent();
			// The PopupView is built against layout and not kept; later popups go through
			// MasterPageView.PopupView's static members.
			new Views.MasterPageView.PopupView(layout);
			this.viewModel = new ViewModels.PagingContractViewModel();
            // Pages are 1-based, and maxpage stays 0 until a load succeeds.
            this.pagecnt = 1;
            // The mask fills the whole AbsoluteLayout and is laid over the list while a prev/next
            // page loads.
            mask = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(mask, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mask, AbsoluteLayoutFlags.All);
            Device.BeginInvokeOnMainThread(async () =>
            {
                await createSourceListView(pagecnt);
                ActivePrevNextEventArgs activeArgs = new ActivePrevNextEventArgs()
                {
                    PageCnt = pagecnt,
                    MaxPage = maxpage
                };
                // If the first load failed, maxpage is still 0 when this button state is sent.
                EventManager.Dispatch("EventActiveButtonPrevNext", this, activeArgs);
            });
            settingLoadingBar();
            // A stored user_system value picks the logo file name; without one, a built-in default
            // name is used.
            LocalStorage ls = new LocalStorage();
            ls.Load("user_system");
            string user_system = "welravex";
            if (ls.ErrorCode == 0 && !string.IsNullOrEmpty(ls.Result.Value))
            {
                user_system = ls.Result.Value;
            }
            XResourceImage xResource = new XResourceImage(null);
            xResource.Path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // The logo is looked for as "<user_system>.png" in the documents folder. If it is not
            // there, the bundled header image is used and the stored curr_image_version entry is
            // removed.
            if (xResource.CheckKey(user_system + ".png"))
            {
                header_logo.Source = xResource.LoadByPath(user_system + ".png");
            }
            else {
                header_logo.Source = "img_header.png";
                ls.Delete("curr_image_version");
            }
            AddMenu();
            layout.Children.Add(MenuGridView);
        }

        // tap on side-menu event
        private async void myHandleMenuTapAsync(object sender, EventArgs e) {
            // The event args must be MenuEventArgs; any other type throws at this cast.
            MenuEventArgs listen = (MenuEventArgs)e;
            var itemTapped = listen.Items;
            string Action = itemTapped.Action;
            // Only the "logout" action is handled; other actions are ignored.
            switch (Action) {
                case "logout":
                    await actionLogout();
                    break;
            }
        }

        private async Task actionLogout()
        {
            // Confirming closes the popup and then logs out. Denying only closes it.
            Command OkClick = new Command(() =>
            {
                MasterPageView.PopupView.ClosePopups();
                processLogout();
            });
            Command DenyClick = new Command(() =>
            {
                MasterPageView.PopupView.ClosePopups();
            });
            MasterPageView.PopupView.Popup = new MasterPageView.PopupModel()
            {
                ShowHeader = false,
                Message = LanguageHelper.GetString("ログアウトしてもよろしいですか？", true),
                ButtonLeft = new MasterPageView.ButtonPopUp()
                {
                    Text = "いいえ",
                    Visible = true,
                    Command = DenyClick
                },
                ButtonRight = new MasterPageView.ButtonPopUp()
                {
                    Text = "はい",
                    Visible = true,
                    Command = OkClick
                }
            };
            await Views.MasterPageView.PopupView.OpenPopups(false);
        }

        // events
        private void registerListenerEvent()
        {
            // These listeners are registered once with a null owner. They are not removed in
            // OnDisappearing, unlike the menu listeners, but by the next list's constructor.
            EventManager.Listen("EventStartLoadingBar", startLoadingBar, null);
            EventManager.Listen("EventStopLoadingBar", stopLoadingBar, null);
            EventManager.Listen("EventGoToPrevListContract", GotoPrepreviousListContract, null);
            EventManager.Listen("EventGoToNextListContract", GotoNextListContract, null);
        }
        // settings loading bar
        private void settingLoadingBar() {
            // The overlay and spinner are built once here and only added to layout while loading.
            // Both are sized proportionally: the mask fills the page, and the spinner is centred
            // at its own size.
            this.Mask_Loading = new StackLayout
            {
                BackgroundColor = Color.Black,
                Opacity = 0.4,
                IsVisible = false
            };
            this.activity = new ActivityIndicator
            {
                Color = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(this.Mask_Loading, new Rectangle(0f, 0f, 1f, 1f));
            AbsoluteLayout.SetLayoutFlags(this.Mask_Loading, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(this.activity, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(this.activity, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        }

        // create loading
        private void startLoadingBar(object sender, EventArgs args) {
            // A second start while the spinner is already in layout is ignored, so the overlay is
            // never added twice.
            if (layout.Children.IndexOf(activity) != -1)
            {
                return;
            }
            this.activity.IsRunning = true;
            Mask_Loading.IsVisible = true;
            layout.Children.Add(Mask_Loading);
            layout.Children.Add(activity);
        }
        private void stopLoadingBar(object sender, EventArgs args)
        {
            this.activity.IsRunning = false;
            Mask_Loading.IsVisible = false;
            layout.Children.Remove(Mask_Loading);
            layout.Children.Remove(activity);
        }

        /// <summary>
        /// The page is loaded first and pagecnt moves only after that load succeeds. The button
        /// state is sent either way, so after a failure the buttons still reflect the unchanged
        /// page.
        /// </summary>
        private async void GotoPrepreviousListContract(object sender, EventArgs e) {
            this.enabledMask();
            ResultModel rs = await createSourceListView(pagecnt - 1);
            if (!rs.GetError())
            {
                if (pagecnt > 0)
                {
                    pagecnt--;
                }
            }
            ActivePrevNextEventArgs activeArgs = new ActivePrevNextEventArgs()
            {
                PageCnt = pagecnt,
                MaxPage = maxpage
            };
            EventManager.Dispatch("EventActiveButtonPrevNext", this, activeArgs);
            this.disabledMask();
        }

        /// <summary>
        /// This mirrors the previous-page handler. pagecnt rises only on a successful load and only
        /// while it is below maxpage.
        /// </summary>
        private async void GotoNextListContract(object sender, EventArgs e)
        {
            this.enabledMask();
            ResultModel rs = await createSourceListView(pagecnt + 1);
            if (!rs.GetError())
            {
                if (pagecnt < maxpage)
                {
                    pagecnt++;
                }
            }
            ActivePrevNextEventArgs activeArgs = new ActivePrevNextEventArgs()
            {
                PageCnt = pagecnt,
                MaxPage = maxpage
            };
            EventManager.Dispatch("EventActiveButtonPrevNext", this, activeArgs);
            this.disabledMask();
        }

        /// <summary>
        /// The parameter shadows the pagecnt field, so this method loads the requested page without
        /// changing the current one. On error it returns before maxpage, the items or the header
        /// text are touched.
        /// </summary>
        private async Task<ResultModel> createSourceListView(int pagecnt) {
            this.listView.BeginRefresh();
            ResultModel rs = await viewModel.GetListDeal(pagecnt);
            this.listView.EndRefresh();
            if (rs.GetError()) {
                processWhenDataListviewEmpty(rs.GetDataResult() as ViewModels.ErrorMessage);
                return rs;
            }
            // maxpage is refreshed on every successful load, so the next button's state follows
            // the latest total.
            this.maxpage = viewModel.GetTotalPages();
            var listDeal = rs.GetDataResult() as List<DealInfo>;
            this.listView.ItemsSource = listDeal;
            // The text reads "showing first to last of total" and is built from the page number
            // and how many deals came back. For example, were PAGE_SIZE 20, page 3 with 7 deals
            // would give 41 to 47.
            string text = string.Format("{0}件中{1}～{2}件を表示しています。", viewModel.GetTotalDeal(), ((pagecnt - 1) * ViewModels.PagingContractViewModel.PAGE_SIZE + 1), ((pagecnt - 1) * ViewModels.PagingContractViewModel.PAGE_SIZE + listDeal.Count));
            TextNumberCurentEventArgs eventArgs = new TextNumberCurentEventArgs()
            {
                Text = text
            };
            // The header and footer get the same args object and text.
            EventManager.Dispatch("EventSetHeaderText", this, eventArgs);
            EventManager.Dispatch("EventSetFooterText", this, eventArgs);
            return rs;
        }

        /// <summary>
        /// Any load error ends in logout: once the awaited OpenPopups call returns, processLogout
        /// replaces the main page with the login page.
        /// </summary>
        private async void processWhenDataListviewEmpty(ViewModels.ErrorMessage message) {
            Command OkClick = new Command(() =>
            {
                MasterPageView.PopupView.ClosePopups();
            });
			MasterPageView.PopupView.Popup = new MasterPageView.PopupModel()
			{
				ShowHeader = false,
                Message = LanguageHelper.GetString(message.Message, true),
				ButtonCenter = new MasterPageView.ButtonPopUp()
				{
					Text = "はい",
					Visible = true,
					Command = OkClick
				}
			};
            await Views.MasterPageView.PopupView.OpenPopups(false);
            processLogout();
        }

        /// <summary>
        /// enabledMask and disabledMask must be paired. Each prev/next handler adds the mask before
        /// loading and removes it after sending the button state.
        /// </summary>
        private  void enabledMask() {
            layout.Children.Add(mask);
        }

        private void disabledMask()
        {
            layout.Children.Remove(mask);
        }

        /// <summary>
        /// Stored credentials, certificate, id and deal count are deleted before the login page
        /// replaces this one.
        /// </summary>
        private void processLogout() {
            LocalStorage ls = new LocalStorage();
            ls.Delete("encrypted_username");
            ls.Delete("encrypted_password");
            ls.Delete("certificate");
            ls.Delete("external_unique_id");
            ls.Delete("deal_count");
            Application.Current.MainPage = new LoginPage();
            FCMService fcmService = new FCMService();
            ls.Load("firebase_token");
            // When a push token is stored, it is deregistered along with the device id and then
            // removed locally. With no token, this step is skipped.
            if (ls.ErrorCode == 0 && !string.IsNullOrEmpty(ls.Result.Value))
            {
                string deviceId = DependencyService.Get<Services.IDeviceInfo>().GetDeviceID();
                fcmService.deleteToken(deviceId, ls.Result.Value);
                ls.Delete("firebase_token");
            }
            
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so it never leaves this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// AddMenu attaches the slide logic to ShowMenu and HideMenu with +=. The menu button
        /// invokes ShowMenu, and the CloseMenu event invokes HideMenu.
        /// </summary>
        public Action ShowMenu { get; set; }
        public Action HideMenu { get; set; }

        public async void AddMenu()
        {
            // The grid splits the screen 1:3. The left quarter is a dark overlay and the right
            // three quarters hold the menu.
            MenuGridView = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            MenuGridView.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            MenuGridView.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(3, GridUnitType.Star)
            });

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // The width is in device-independent units: for example, 1080 pixels at density 3
            // gives 360. Translating the grid by this width with zero duration parks the menu off
            // screen to the right.
            var width = mainDisplayInfo.Width / mainDisplayInfo.Density;
            AbsoluteLayout.SetLayoutBounds(MenuGridView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(MenuGridView, AbsoluteLayoutFlags.All);

            await MenuGridView.TranslateTo(width, 0, 0);

            StackLayout BackGroundOverView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0.5,
                BackgroundColor = Color.Black,
                Spacing = 0,
           };

            TapGestureRecognizer MyTapGesture = new TapGestureRecognizer();
            // Tapping the dark overlay slides the menu back off screen and hides the overlay at
            // once, without waiting for the animation.
            MyTapGesture.Tapped += (sender, e) =>
            {
                MenuGridView.TranslateTo(width, 0, 250, null);
                BackGroundOverView.Opacity = 0;
            };

            BackGroundOverView.GestureRecognizers.Add(MyTapGesture);

            Views.MasterPageView.MenuView MenuContent = new Views.MasterPageView.MenuView();

            MenuGridView.Children.Add(BackGroundOverView, 0, 0);
            MenuGridView.Children.Add(MenuContent, 1, 0);

            // Each show rebuilds the list, which holds a single logout item, before the slide-in.
            // The overlay is reset to transparent, the menu slides in over 350 ms, and then the
            // overlay fades to 0.3.
            ShowMenu += async () =>
            {
                BackGroundOverView.Opacity = 0;
                List<MenuItems> menuItems = new List<MenuItems>();
                MenuItems item = new MenuItems
                {
                    Key = "logout",
                    Title = "ログアウト",
                    PaddingTitle = Device.RuntimePlatform ==  "iOS" ? new Thickness(0, 12, 0, 5) : new Thickness(0, 10, 0, 5),
                    FontSize = 18,
                    Icon = "\uF138",
                    IconHeight = 25,
                    PaddingIcon = new Thickness(5, 10, 0, 0),
                    Url = "",
                    Action = "logout",
                    Child = 2,
                    ShowIcon = true,
                    BackGround = Color.White,
                    ShowVersion = false,
                    TextColor = AppSetting.TextColor
                };
                menuItems.Add(item);
                MenuContent.LoadListView(menuItems);

                await MenuGridView.TranslateTo(0, 0, 350);
                await BackGroundOverView.FadeTo(0.3, 150);
            };
            // Hiding matches the overlay tap: a 250 ms slide out and an immediate transparent
            // overlay.
            HideMenu += () =>
            {
                MenuGridView.TranslateTo(width, 0, 250, null);
                BackGroundOverView.Opacity = 0;
            };
        }
        void BtnShowMenu(object sender, EventArgs e)
        {
            // ShowMenu is only non-null once AddMenu has attached its handler.
            ShowMenu.Invoke();
        }
    }
}
