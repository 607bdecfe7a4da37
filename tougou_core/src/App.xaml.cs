/*
 * Starts the application. The constructor sets up shared text resources, event listeners and
 * push-token storage, and the lifecycle overrides decide which page becomes MainPage. OnStart
 * loads configuration, checks the network and version, then picks auto-login or login from stored
 * credentials and a login age limit kept in local storage. OnSleep records pauseTime, and OnResume
 * compares against it to force a fresh auto-login after a long pause. LoadResource and LoadImage
 * re-download text or images only when the stored version differs from the one announced, and then
 * record the new version in local storage.
 */
using System;
using System.Diagnostics;
using QuaviVex.EventManagerLib;
using QuaviVex.LocalStorageLib;
using QuaviVex.ResourcesManager;
using Plugin.FirebasePushNotification;
using tougou_core.Common.Constants;
using tougou_core.Common.Helpers;
using tougou_core.Configuration;
using tougou_core.ViewModels;
using tougou_core.Models;
using tougou_core.Models.CustomeEventArgs;
using tougou_core.Models.APIsResponse;

using System.Threading.Tasks;
using Xamarin.Forms;
using tougou_core.Views;
using tougou_core.Config;
using Connectivity = Xamarin.Essentials.Connectivity;
using MasterPageView = tougou_core.Views.MasterPageView;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

using System.IO;

namespace tougou_core
{
	
    public partial class App : Application
    {
        /// <summary>
        /// Reads page configuration and compares the app version; shared by the constructor,
        /// LoadPageConfig and checkVersion.
        /// </summary>
        private VersionViewModel version;
        /// <summary>
        /// Created again on each LoadImage run.
        /// </summary>
        private ResourceVersionViewModel resourceVersion;
        /// <summary>
        /// Text resource shared app-wide; created empty here and filled by ImportPath in
        /// checkNetwork or LoadResource.
        /// </summary>
        public static XResourceText XmlText;
        /// <summary>
        /// Set in OnSleep and read by checkTokenExpired; until the first sleep it holds
        /// DateTime.MinValue, so an elapsed-time check against it counts as expired.
        /// </summary>
        private DateTime pauseTime;

        public App()
        {
            InitializeComponent();
            XmlText = new XResourceText(null);
            version = new VersionViewModel();
            LoadingSystemInfo();
            //Listen event
            EventManager.Listen(AppConst.EVENT_LOAD_RESOURCE, this.LoadResource, this);
            // Both handlers cast their EventArgs to PageConfigVersionArgs, so whatever dispatches
            // these events must pass that type or the cast throws.
            EventManager.Listen(AppConst.EVENT_LOAD_IMAGE, this.LoadImage, this);
            version.LoadPageConfig();
            // On Android the window resizes when the soft keyboard opens, rather than panning.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            //Listen Firebase Push Notifikation

            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                System.Console.WriteLine("Token : " + p.Token);
                LocalStorage local = new LocalStorage();
                Data data = new Data() { Key = AppConst.STORAGE_NEW_FIREBASE_TOKEN_KEY, Value = p.Token };
                // A nonzero ErrorCode from Load leads to Add, so the first token is added and
                // later refreshes go through Update.
                local.Load(AppConst.STORAGE_NEW_FIREBASE_TOKEN_KEY);
                if (local.ErrorCode != 0)
                {
                    local.Add(data);
                }
                else
                {
                    local.Update(data);
                }
                
            };

            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                Debug.WriteLine("Received");
            };

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                

                Debug.WriteLine("Opened");
            };
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            System.Console.WriteLine("OnStart");
            appSetting();
            processLoadFrist();
            checkLoadPage();
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            System.Console.WriteLine("OnSleep");
            base.OnSleep();
            pauseTime = System.DateTime.Now;
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            System.Console.WriteLine("OnResume");
            // The steps run in order: network state and text resources first, then page config in
            // the background, then the version result is stored before the page choice below.
            checkNetwork();
            LoadPageConfig();
            checkVersion();

          
            // Only one branch runs. An open login page is kept, a missing certificate sends the
            // login event, a login that is too old clears the token and shows LoginPage, and a
            // pause of 30 minutes or more reloads through LoadingPage with its second argument
            // true.
            if (Application.Current.MainPage is LoginPage)
            {
                // let this page stay with
            }
            else if (string.IsNullOrEmpty(AppConst.CERTIFICATE_KEY_VALUE))
            {
                EventManager.Dispatch(AppConst.EVENT_GO_TO_LOGIN_PAGE, this, null);
            }
            else if (checkOverDateLogin())
            {
                LocalStorage oldToken = new LocalStorage();
                oldToken.Delete(AppConst.STORAGE_TOKEN_KEY);
                App.Current.MainPage = new LoginPage();
            }
            else if (checkTokenExpired())
            {
                App.Current.MainPage = new LoadingPage("自動ログインを行っています。", true);
            }
        }

        /// <summary>
        /// Turns a deep link into a relative web path and asks the web view to load it; an empty or
        /// null url does nothing.
        /// </summary>
        public void CheckOpenByDeeplink(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                string link = "/mypage/top/index/";
                // Only a link that starts with schema, "://", host and MYPAGE_PATH keeps its tail,
                // so a tail of "/abc" gives "/mypage/abc/". Any other link falls back to the top
                // page path.
                if (url.IndexOf(AppConst.DEEPLINK_SCHEMA + "://" + AppConst.DEEPLINK_HOST + AppConst.MYPAGE_PATH) == 0)
                {
                    link = AppConst.MYPAGE_PATH + url.Replace(AppConst.DEEPLINK_SCHEMA + "://" + AppConst.DEEPLINK_HOST + AppConst.MYPAGE_PATH, "") + "/";
                }

                MenuEventArgs args = new MenuEventArgs();
                args.Items = new MenuItems();
                args.Items.Url = link;
                EventManager.Dispatch(AppConst.EVENT_WEB_VIEW_LOAD, this, args);
            }
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
        }

        private void Connectivity_ConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            checkNetwork();
        }

        private void LoadPageConfig()
        {
            // Runs off the UI thread, so OnResume does not wait for it, and checkVersion may run
            // before it ends.
            Task.Run(() =>
            {
                version.LoadPageConfig();
            });
        }

        private void processLoadFrist()
        {
            // After this, each network change runs checkNetwork again.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            checkNetwork();
            checkVersion();
        }

        private void checkLoadPage()
        {

            LocalStorage local = new LocalStorage();
            // isExistsToken runs first and also sets AppConst.CERTIFICATE_KEY_VALUE; because &&
            // short-circuits, the age check runs only when a token exists.
            if (isExistsToken(local) && !checkOverDateLogin())
            {
                App.Current.MainPage = new LoadingPage("自動ログインを行っています。", false);
            }
            else
            {
                // Any failed check drops the stored token, so the next start also goes to login.
                LocalStorage localToken = new LocalStorage();
                localToken.Delete(AppConst.STORAGE_TOKEN_KEY);
                App.Current.MainPage = new LoginPage();
            }
        }

        private void checkNetwork()
        {
            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
               
                AppConst.IsNetworkConnected = true;
                // Text is imported only while the resource is empty, so a reconnect does not
                // reload it.
                if (XmlText.GetAll().Count == 0) {
                    XmlText.ImportPath("https://app.example/public/api_lang/jp/resource_language.xml", false);
                }
            }
            else
            {
                AppConst.IsNetworkConnected = false;

                // The popup is built on the main thread because this method can be called from the
                // connectivity event's thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Command OkClick = new Command(() =>
                    {
                        MasterPageView.PopupView.ClosePopups();
                        // The extra event is sent only when LoadingPage is the main page.
                        if (Application.Current.MainPage.GetType() == typeof(LoadingPage))
                        {
                            EventManager.Dispatch("event_network_error_ok", null, null);
                        }
                    });


                    MasterPageView.PopupView.Popup = new MasterPageView.PopupModel()
                    {
                        ShowHeader = false,
                        Message = LanguageHelper.GetString("通信エラーが発生しました。お手数ですが通信環境の良いところで再度お試しください。", true),
                        ButtonCenter = new MasterPageView.ButtonPopUp()
                        {
                            Text = "はい",
                            Visible = true,
                            Command = OkClick
                        }
                    };
                    await MasterPageView.PopupView.OpenPopups(false);
                });
            }
        }

        private void checkVersion()
        {
            // The result is stored in AppSetting before EVENT_APP_RESUME is dispatched, so
            // handlers of that event can read it.
            VersionApiResponse versionApiResponse = this.version.CompareVesion();

            Config.AppSetting.Version_Api_Response = versionApiResponse;

            EventManager.Dispatch(AppConst.EVENT_APP_RESUME, this, null);
        }

        /// <summary>
        /// This is async void: OnStart does not wait for it, so processLoadFrist and checkLoadPage
        /// may run before AppSetting.Config is assigned.
        /// </summary>
        private async void appSetting()
        {
            using (var cts = new System.Threading.CancellationTokenSource())
            {
                Configuration.Configuration config = await ConfigurationManager.Instance.GetAsync(cts.Token);
                Configuration.AppSetting.Config =  config;
            }
        }

        /// <summary>
        /// Clears the saved login fields; called when either encrypted credential is missing.
        /// </summary>
        private void deleteOldDataLocal(LocalStorage local)
        {
            local.Delete(AppConst.USER_NAME_LOGIN);
            local.Delete(AppConst.PASSWORD_LOGIN);
            local.Delete(AppConst.STORAGE_SAVE_USER_ID_KEY);
            local.Delete(AppConst.STORAGE_TOKEN_KEY);
            local.Delete(AppConst.STORAGE_PUSH_CONNECTING_KEY);
            local.Delete(AppConst.STORAGE_DISPLAY_PREMIUM_MALL);
        }

        /// <summary>
        /// Returns true only when both encrypted credentials and the certificate are stored; a
        /// missing credential also wipes the old login data.
        /// </summary>
        private bool isExistsToken(LocalStorage local)
        {
            local.Load(AppConst.ENCRYPTED_USER_NAME_LOGIN);

            if (local.Result == null)
            {
                deleteOldDataLocal(local);
                return false;
            }

            local.Load(AppConst.ENCRYPTED_PASSWORD_LOGIN);

            if (local.Result == null)
            {
                deleteOldDataLocal(local);
                return false;
            }

            local.Load(AppConst.STORAGE_TOKEN_KEY);
            Data resultCertificate = local.Result;
            if (resultCertificate != null && resultCertificate.ErrorCode == 0)
            {
                // As a side effect, the stored certificate becomes the app-wide value that
                // OnResume checks.
                AppConst.CERTIFICATE_KEY_VALUE = resultCertificate.Value.ToString();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A stored value of "false" opens PagingPage, while "true", a missing key or a load error
        /// opens MasterPage.
        /// </summary>
        private void checkSetDeal(LocalStorage local)
        {
            local.Load(AppConst.TOS_SETDEAL_KEY);

            Data whetherToSetDeal = local.Result;
            if (whetherToSetDeal != null && whetherToSetDeal.ErrorCode == 0)
            {
                if (!bool.Parse(whetherToSetDeal.Value))
                {
                    App.Current.MainPage = new PagingPage();
                    return;
                }
            }

            App.Current.MainPage = new MasterPage();
        }

        /// <summary>
        /// Returns true when the saved login is older than the allowed number of days. A missing or
        /// empty limit counts as expired, and -1 turns expiry off.
        /// </summary>
        private bool checkOverDateLogin()
        {
            LocalStorage local = new LocalStorage();
            local.Load(AppConst.OVER_TIME_LATE);

            int date = 0;
            if (local.ErrorCode == 0 && !String.IsNullOrEmpty(local.Result.Value))
            {
                date = int.Parse(local.Result.Value);
            }
            else
            {
                return true;
            }

            if (date == -1)
            {
                return false; //do not auto delete
            }

            // If no login time is stored, the result is false.
            local.Load(AppConst.CURRETN_TIME_LOGIN);


            Data resultCertificate = local.Result;
            if (resultCertificate != null)
            {
                try
                {
                    DateTime timeSet;
                    // An unparsable time leaves timeSet at DateTime.MinValue.
                    DateTime.TryParse(resultCertificate.Value, out timeSet);

                    // For example, a login at noon with a limit of 7 gives noon seven days later,
                    // and the result is true only once now is strictly later; if AddDays throws,
                    // the catch returns false.
                    DateTime addTime = timeSet.AddDays(date);
                    if (DateTime.Now.CompareTo(addTime) == 1)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// True when 30 minutes or more have passed since the last OnSleep: a sleep of 31 minutes
        /// returns true, and one of 29 returns false.
        /// </summary>
        private bool checkTokenExpired()
        {
            DateTime currentTime = System.DateTime.Now;
            TimeSpan time = currentTime - pauseTime;

            if (time.TotalMinutes >= 30)
            {
                return true;
            }

            return false;
        }

        private void LoadingSystemInfo()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Uses the major part of the OS version, so "10.3.1" gives 10 and sets
                // IS_IOS_VER_10. An unparsable part leaves the flag unchanged.
                string version = DeviceInfo.Version.ToString().Split('.')[0];
                int versionNumber;
                if (int.TryParse(version, out versionNumber) && versionNumber < 11)
                {
                    AppConst.IS_IOS_VER_10 = true;
                }
            }
        }

        /// <summary>
        /// Downloads new images when the version in the event args is newer than the one in use.
        /// </summary>
        private async void LoadImage(object sender, EventArgs e)
        {
            PageConfigVersionArgs pageConfigVersionArgs = (PageConfigVersionArgs)e;
            int LatestImageVersion = int.Parse(pageConfigVersionArgs.VersionImage);
            bool isExistCurrentImageVersion = false;
            // Starts from the default version, which stays when no stored version is found or when
            // this user system's image file is missing.
            int CurrentImageVersion = int.Parse(Config.AppSetting.DEFAULT_IMAGE_RESOURCE_VERSION);

            LocalStorage localStorage = new LocalStorage();
            XResourceImage imageResource = new XResourceImage(null) { Path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) };

            // Default user system name, replaced by the stored one when present; it names the
            // image file checked below.
            string userSysValue = "welravex";
            localStorage.Load(AppConst.STORAGE_USER_SISTEM_KEY);
            if (localStorage.ErrorCode == 0 && !String.IsNullOrEmpty(localStorage.Result.Value))
            {
                userSysValue = localStorage.Result.Value;
            }

            localStorage.Load(AppConst.CURRENT_IMAGE_VERSION_KEY);

            // A stored version counts only if the matching image exists in the documents folder.
            // With 3 stored, the file present and 5 announced, a download starts; without the
            // file, the default version is compared instead.
            if (localStorage.ErrorCode == 0 && imageResource.CheckKey(userSysValue + ".png"))
            {
                CurrentImageVersion = int.Parse(localStorage.Result.Value);
                isExistCurrentImageVersion = true;
            }

            resourceVersion = new ResourceVersionViewModel();

            // An announced version that is equal or older does nothing.
            if (CurrentImageVersion < LatestImageVersion)
            {
                APIResponse<ResourceVersionApiResponse> resourceVersionResponse = await resourceVersion.GetListImageByVesionAsync();
                // The version is recorded only once every listed image is saved, so a failed list
                // or download is tried again at the next load.
                if (resourceVersionResponse == null || !await resourceVersion.DownloadAndSaveImageAsync(resourceVersionResponse.ReturnValue.ListResource, LatestImageVersion))
                {
                    return;
                }

                Data dataImageVersion = new Data();
                dataImageVersion.Key = AppConst.CURRENT_IMAGE_VERSION_KEY;
                dataImageVersion.Value = LatestImageVersion.ToString();
                // Update is used when a version was read earlier, and Add otherwise. Add fails on a
                // version kept without this user system's image, and Update then overwrites it.
                if (isExistCurrentImageVersion)
                {
                    localStorage.Update(dataImageVersion);
                }
                else
                {
                    localStorage.Add(dataImageVersion);
                    if (localStorage.ErrorCode != 0)
                    {
                        localStorage.Update(dataImageVersion);
                    }
                }
            }
        }

        /// <summary>
        /// Re-imports the text resource when the stored resource version is missing or differs from
        /// the one in the args, then records the new version.
        /// </summary>
        private void LoadResource(object sender, EventArgs args)
        {
            PageConfigVersionArgs e = (PageConfigVersionArgs)args;
            LocalStorage local = new LocalStorage();
            local.Load(AppConst.VERSION_RESOURCE_KEY);
            if (local.ErrorCode != 0 || local.Result.Value != e.VersionResource)
            {
                XmlText.ImportPath("https://app.example/public/api_lang/jp/resource_language.xml", false);
                QuaviVex.LocalStorageLib.Data data = new QuaviVex.LocalStorageLib.Data();
                data.Key = AppConst.VERSION_RESOURCE_KEY;
                data.Value = e.VersionResource;
                // If Add reports an error, Update is tried instead, which covers a key that is
                // already stored.
                local.Add(data);
                if (local.ErrorCode != 0)
                {
                    local.Update(data);
                }
            }
        }
    }
}
