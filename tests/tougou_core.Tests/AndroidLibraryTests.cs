/*
 * These tests drive the app's Android-side libraries end to end in one process, against the
 * backend and the device program's hooks: notifications, the chooser, Launcher and Connectivity.
 * AndroidPlatform starts the head's MainActivity on the main looper. Tests route calls that touch
 * views or the platform through OnMain, so they run on that thread. Activity is a static field, so
 * the first OnMain from any test runs Start, and every later test shares that activity and its
 * Forms application. WaitFor polls for asynchronous results such as page loads. Four of the five
 * test classes derive from DeviceDataTest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Newtonsoft.Json.Linq;
using QuaviVex.CustomControlLib;
using QuaviVex.CustomControlLib.Action;
using QuaviVex.HybridWebViewLib;
using QuaviVex.PushNotificationLib;
using QuaviVex.ResourcesManager;
using QuaviVex.RestServiceApi;
using QuaviVex.ServiceAndPermissionLib;
using QuaviVex.SystemManager;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace tougou_core.Tests
{
    /// <summary>The Android stand-in in this process, started once, as the head starts it.</summary>
    static class AndroidPlatform
    {
        /// <summary>The head's activity, which answers the chooser; its app is an empty one.</summary>
        public static readonly tougou_core.Droid.MainActivity Activity = Start();

        /// <summary>
        /// This runs once, from the static initializer of Activity. GetTypes forces the head
        /// assembly to load, so its registrations exist before DependencyService.Get is called.
        /// </summary>
        static tougou_core.Droid.MainActivity Start()
        {
            // Loading the head brings its [Dependency] registrations.
            typeof(tougou_core.Droid.MainActivity).Assembly.GetTypes();
            var activity = new tougou_core.Droid.MainActivity();
            // ActivityObject.Instance is set before Forms.Init, so anything that reads it during
            // initialisation already sees this activity.
            ActivityObject.Instance = activity;
            // Init and LoadApplication run on the main looper. The lambda returns 0 only because
            // Invoke takes a Func.
            DeviceHost.MainLooper.Invoke(() =>
            {
                Xamarin.Forms.Forms.Init(activity, null);
                activity.LoadApplication(new Xamarin.Forms.Application());
                return 0;
            });
            return activity;
        }

        /// <summary>
        /// Reading Activity first forces the one-time Start before anything is queued. Invoke
        /// returns func's result, so the caller waits for it. For that reason, tests wrap void
        /// calls in lambdas that return 0.
        /// </summary>
        public static T OnMain<T>(Func<T> func)
        {
            var _ = Activity;
            return DeviceHost.MainLooper.Invoke(func);
        }

        /// <summary>Waits until the condition, checked on the main thread, holds.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            // This polls at most 200 times, 50 ms apart, which is about 10 seconds. It then
            // asserts once more, so a timeout fails the test instead of returning quietly.
            for (var i = 0; i < 200 && !OnMain(condition); i++) System.Threading.Thread.Sleep(50);
            Assert.True(OnMain(condition));
        }
    }

    public class PushLibraryTests : DeviceDataTest
    {
        [Fact]
        public void NotificationCenterForwardsToThePlatform()
        {
            // FCMService is created here and its callbacks are called by hand, as the messaging
            // platform would call them. The token passed to OnNewToken must then come back from
            // the center's GetToken.
            var center = AndroidPlatform.OnMain(() => NotificationCenter.Instance);
            var service = new QuaviVex.PushNotificationLib.FCMService();
            service.OnNewToken("token-1");
            Assert.Equal("token-1", center.GetToken().Data);
            center.CreateTopic("news");
            // Subscriptions made through the center are checked on
            // FirebaseMessaging.Instance.Topics, on the platform side, not through the center's
            // own result.
            Assert.Contains("news", FirebaseMessaging.Instance.Topics);
            center.UnSubscribeTopic("news");
            Assert.DoesNotContain("news", FirebaseMessaging.Instance.Topics);
            Assert.Equal(StatusCode.Success, center.CreateNotificationChannel("c1", "Channel", "d").StatusCode);
            Assert.Equal(StatusCode.Success, center.DeleteNotificationChannel("c1").StatusCode);
            Assert.Equal(StatusCode.Success, center.IsPlayServicesAvailable().StatusCode);
            // App name, version, build number and device type are compared as one array of each
            // result's Data, in that order.
            Assert.Equal(new[] { "マイページ", "1.0.0", "1", "android" },
                new[] { center.GetAppName(), center.GetAppVersion(), center.GetBuildNumber(), center.GetDeviceType() }.Select(r => r.Data));

            // The handler casts the event args to DataResult<MessageResult>. The message must
            // reach this handler and also post a device notification whose title and text come
            // from the title and message keys.
            DataResult<MessageResult> received = null;
            center.OnMessageReceived += (s, e) => received = (DataResult<MessageResult>)e;
            service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["title"] = "T", ["message"] = "M" }));
            Assert.Equal("M", received.Data.Data["message"]);
            Assert.Contains(DeviceHost.Notifications, n => n.Title == "T" && n.Text == "M");
        }

        [Fact]
        public void NcmbRecordIsKeptAtTheServerAndAWrongKeyIsRefused()
        {
            // A fresh GUID tag keeps records left by earlier runs from matching FetchByConditions
            // below.
            var ncmb = AndroidPlatform.OnMain(() => NCMB.Instance);
            ncmb.ApplicationKey = tougou_core.Config.AppSetting.NCMB_APPLICATION_KEY;
            ncmb.ClientKey = tougou_core.Config.AppSetting.NCMB_CLIENT_KEY;
            var tag = Guid.NewGuid().ToString("N");
            // AddAllowKey for deviceType leaves the message "Key is ignore". A Put of tag is
            // refused with Error until tag itself has been allowed.
            ncmb.AddAllowKey("deviceType");
            Assert.Equal("Key is ignore", ncmb.Result.Message);
            ncmb.Put("tag", tag);
            Assert.Equal(StatusCode.Error, ncmb.Result.StatusCode);
            ncmb.AddAllowKey("tag");
            ncmb.Put("tag", tag);
            Assert.Equal(StatusCode.Success, ncmb.Result.StatusCode);

            // Each call leaves its outcome in ncmb.Result instead of returning it. Create fills
            // ObjectID, which is kept in id for the Delete calls below.
            ncmb.Create();
            Assert.Equal(StatusCode.Success, ncmb.Result.StatusCode);
            var id = ncmb.ObjectID;
            ncmb.Fetch();
            Assert.Equal(tag, (string)JObject.Parse((string)ncmb.Result.Data)["tag"]);
            ncmb.Put("tag", tag + "-2");
            ncmb.Update();
            Assert.Equal(StatusCode.Success, ncmb.Result.StatusCode);
            // Searching by the changed tag must find this same object, which shows that Update
            // reached the server.
            ncmb.FetchByConditions(new JObject { { "tag", tag + "-2" } });
            Assert.Equal(id, (string)JObject.Parse((string)ncmb.Result.Data)["results"][0]["objectId"]);

            // With a wrong client key the delete fails with a signature error. After the key is
            // restored the delete succeeds, and a second delete of the same id reports that there
            // is no such installation.
            ncmb.ClientKey = "wrong";
            ncmb.Delete(id);
            Assert.Equal(StatusCode.Error, ncmb.Result.StatusCode);
            Assert.Contains("wrong key or signature", ncmb.Result.Message);
            ncmb.ClientKey = tougou_core.Config.AppSetting.NCMB_CLIENT_KEY;
            ncmb.Delete(id);
            Assert.Equal(StatusCode.Success, ncmb.Result.StatusCode);
            ncmb.Delete(id);
            Assert.Contains("No such installation", ncmb.Result.Message);
        }
    }

    public class SystemAndNetworkTests : DeviceDataTest
    {
        [Fact]
        public void SystemManagerReadsThePackageAndOpensTheStore()
        {
            var system = AndroidPlatform.OnMain(() => new SystemManager());
            Assert.Equal("1.0.0", system.CurrentVersion);
            Assert.Equal("com.example.tougoucore", system.PackageName);
            Assert.Contains("Android", system.UserAgent);
            Assert.Equal("2", system.DeviceCode);
            // Launcher.Opened collects every address handed to the browser. The handler is removed
            // before the assertion. A market: address is expected back rewritten to the store's
            // web page for the same id, while an https address passes through unchanged.
            var opened = new List<string>();
            Launcher.Opened += opened.Add;
            Assert.True(system.UpdateStorage("market://details?id=com.example.tougoucore"));
            Assert.True(system.UpdateStorage("https://store.example/app"));
            Launcher.Opened -= opened.Add;
            Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.example.tougoucore", "https://store.example/app" }, opened);
        }

        [Fact]
        public void NetworkChangesRaiseTheirEventsWhileDetecting()
        {
            var network = Network.Instance;
            var events = new List<string>();
            network.OnNetworkEnableEvent += (s, e) => events.Add("enable " + ((Network.DataResult)e).TypeName);
            network.OnNetworkDisableEvent += (s, e) => events.Add("disable " + ((Network.DataResult)e).TypeName);
            // Start and stop run on the main thread. Connectivity.SetNetworkAccess raises
            // ConnectivityChanged on the test thread itself, and it does nothing when the access
            // is unchanged.
            AndroidPlatform.OnMain(() => { network.StartDetectNetwork(); return 0; });
            // Dropping to None should raise disable with type NONE and make IsNetworkAvailable
            // false. Going back to Internet should raise enable with type WIFI.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            Assert.False(network.IsNetworkAvailable());
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            Assert.True(network.Data.IsConnected);
            AndroidPlatform.OnMain(() => { network.StopDetectNetwork(); return 0; });
            // After StopDetectNetwork these two changes must raise nothing, so the list holds
            // exactly the two events raised while detection ran.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            Assert.Equal(new[] { "disable NONE", "enable WIFI" }, events);
        }

        [Fact]
        public async Task PickedFileCompletesThePickerAndIsRead()
        {
            // The picker is resolved from the head's registrations loaded in Start. photo.png is
            // written into the device's storage folder, so the chooser can be answered with it.
            var picker = AndroidPlatform.OnMain(() => DependencyService.Get<IPick>());
            File.WriteAllText(Path.Combine(DeviceHost.StorageDir, "photo.png"), "picture");
            var cancelled = picker.PickImageAsync();
            // Answering the chooser with null completes the pending pick with null. The
            // five-second WaitAsync makes a pick that never completes fail the test.
            DeviceHost.AnswerChooser(null);
            Assert.Null(await cancelled.WaitAsync(TimeSpan.FromSeconds(5)));
            var picked = picker.PickImageAsync();
            DeviceHost.AnswerChooser("photo.png");
            var address = await picked.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("content://storage/photo.png", address);
            Assert.Equal("photo.png", await picker.GetFileNameFromUriAsync(address));
            Assert.Equal("picture", System.Text.Encoding.UTF8.GetString(await picker.GetByteFromUriAsync(address)));
            // A content address for a file that is not in storage gives null bytes.
            Assert.Null(await picker.GetByteFromUriAsync("content://storage/missing.png"));
        }
    }

    public class HybridWebViewRendererTests : DeviceDataTest
    {
        string called;

        /// <summary>
        /// RegisterAction is given this method, and the page script calls it by the same name,
        /// fromPage, which stores its argument in called.
        /// </summary>
        void fromPage(string data) => called = data;

        /// <summary>
        /// Logs in through RestService and returns returnValue.certificate from the answer. Tests
        /// send it as a jwtoken cookie or header. Waiting on Result blocks the test thread until
        /// the login answers.
        /// </summary>
        static string Token()
        {
            var login = new RestService { Url = "https://service-a.example/mypage/api_server/login", Method = "POST", Body = "username=pw001&password=pass-pw001" }
                .AddHeader("Authorization", tougou_core.Config.AppSetting.HEADER_AUTHORIZATION_VALUE).Run<JObject>().Result;
            return (string)login.Target["returnValue"]["certificate"];
        }

        /// <summary>
        /// The HybridWebView is created on the main thread, and setup registers handlers and
        /// settings before the view becomes the main page. Its renderer appears later, so WaitFor
        /// polls until one exists. The native WebView is then taken from the WebViewRenderer's
        /// Control, so tests can run script and read its status and URL.
        /// </summary>
        static (HybridWebView view, Android.Webkit.WebView native) Show(Action<HybridWebView> setup)
        {
            var view = AndroidPlatform.OnMain(() =>
            {
                var web = new HybridWebView();
                setup(web);
                Xamarin.Forms.Application.Current.MainPage = new ContentPage { Content = web };
                return web;
            });
            AndroidPlatform.WaitFor(() => Xamarin.Forms.Platform.Android.Renderers.Of(view) != null);
            return (view, ((Xamarin.Forms.Platform.Android.WebViewRenderer)Xamarin.Forms.Platform.Android.Renderers.Of(view)).Control);
        }

        [Fact]
        public void PageCallsActionsAndTheEventsAndPredicateAreRaised()
        {
            var token = Token();
            var events = new List<string>();
            // The jwtoken cookie carries the login certificate, so the top page answers 200. The
            // predicate marks blocked.example as a host whose loads are overridden.
            var (view, native) = Show(web =>
            {
                web.OnReady += (s, e) => events.Add("ready");
                web.OnPageCommitVisible += (s, e) => events.Add("visible");
                web.OnError += (s, e) => events.Add("error " + ((WebviewRequestError)e).ErrorCode);
                web.SetCookiesSetting(new List<CookieWebview> { new CookieWebview("jwtoken", token) });
                web.RegisterAction(fromPage);
                web.ShouldOverrideUrlLoading(uri => uri.Host == "blocked.example");
                web.Source = "https://service-a.example/mypage/top/index/";
            });
            AndroidPlatform.WaitFor(() => native.LastStatus == 200);
            AndroidPlatform.OnMain(() => { native.EvaluateJavascript("fromPage('from page')", null); return 0; });
            Assert.Equal("from page", called);
            // No event is expected from the navigation to blocked.example: the event list below
            // has nothing for it.
            AndroidPlatform.OnMain(() => { native.EvaluateJavascript("window.location.href = 'https://blocked.example/'", null); return 0; });
            // Clearing all cookies removes jwtoken, so the second page answers 401. The expected
            // events are ready once, visible for each page, and error 401 just before the second
            // visible.
            AndroidPlatform.OnMain(() => { CookieManagerClear(); view.Source = "https://service-a.example/mypage/other/"; return 0; });
            AndroidPlatform.WaitFor(() => native.LastStatus == 401);
            Assert.Equal(new[] { "ready", "visible", "error 401", "visible" }, events);
            Assert.Equal("https://service-a.example/mypage/other/", native.Url);
        }

        static void CookieManagerClear() => Android.Webkit.CookieManager.Instance.RemoveAllCookie();

        [Fact]
        public async Task CookiesAreSetReadAndDestroyedAndHeadersGoWithThePage()
        {
            var token = Token();
            // Here the token goes as a jwtoken header instead of a cookie. The first Source is
            // replaced at once by the top page, and the 200 shows the header went with that
            // request.
            var (view, native) = Show(web =>
            {
                web.SetHeader(new Dictionary<string, string> { ["jwtoken"] = token });
                web.Source = "https://service-a.example/mypage/first/";
            });
            AndroidPlatform.OnMain(() => { view.Source = "https://service-a.example/mypage/top/index/"; return 0; });
            AndroidPlatform.WaitFor(() => native.LastStatus == 200);
            // The cookie calls report through callbacks, and TaskCompletionSources turn them into
            // awaits with a five-second limit. GetCookies is chained inside SetCookie's callback,
            // so it runs after theme is set.
            var read = new TaskCompletionSource<List<CookieWebview>>();
            var one = new TaskCompletionSource<CookieWebview>();
            AndroidPlatform.OnMain(() =>
            {
                view.SetCookie(new CookieWebview("theme", "dark"), () => view.GetCookies(read.SetResult));
                view.GetCookie("theme", one.SetResult);
                return 0;
            });
            var cookies = await read.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Contains(cookies, c => c.Name == "jwtoken" && c.Value == token);
            Assert.Equal("dark", (await one.Task.WaitAsync(TimeSpan.FromSeconds(5))).Value);
            var destroyed = false;
            // destroyed is checked straight after OnMain, so DestroyCookies is expected to call
            // back before returning. Afterwards CookieManager must hold no cookie for the
            // service's address.
            AndroidPlatform.OnMain(() => { view.DestroyCookies(() => destroyed = true); return 0; });
            Assert.True(destroyed);
            Assert.Null(Android.Webkit.CookieManager.Instance.GetCookie("https://service-a.example/"));
        }
    }

    public class CustomControlActionTests
    {
        [Fact]
        public async Task ActionsRunOnAViewInOrderAndStopAllCancels()
        {
            var view = AndroidPlatform.OnMain(() => new BoxView());
            // run returns a task that OnMain hands back, and the task is awaited off the main
            // thread. The sequence reports true once all its actions finish, and each action's
            // final value is then read on the main thread.
            var done = await AndroidPlatform.OnMain(() => new sequence(
                new moveTo(new Vec2(100, 50), 10), new scaleTo(2, 10), new rotateTo(90, 10), new fadeTo(0.5, 10), new delay(5)).run(view));
            Assert.True(done);
            Assert.Equal((100.0, 50.0, 2.0, 90.0, 0.5), AndroidPlatform.OnMain(() => (view.TranslationX, view.TranslationY, view.Scale, view.Rotation, view.Opacity)));
            // fadeIn and fadeOut are expected to end at full and zero opacity, and jumpTo sets the
            // translation from its Vec2 alone.
            await AndroidPlatform.OnMain(() => new fadeIn(10).run(view));
            Assert.Equal(1, view.Opacity);
            await AndroidPlatform.OnMain(() => new fadeOut(10).run(view));
            Assert.Equal(0, view.Opacity);
            await AndroidPlatform.OnMain(() => new jumpTo(new Vec2(7, 8)).run(view));
            Assert.Equal((7.0, 8.0), (view.TranslationX, view.TranslationY));
            // scaleTo(3) is stopped right after it starts, yet the test expects scale 3. So
            // StopAllAction is expected to leave the running action at its final value.
            AndroidPlatform.OnMain(() => { view.JumpTo(1, 2); view.RunAction(new scaleTo(3, 10)); view.StopAllAction(); return 0; });
            Assert.Equal((1.0, 2.0, 3.0), (view.TranslationX, view.TranslationY, view.Scale));
        }
    }
}
