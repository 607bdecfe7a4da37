/*
 * Android launcher activity that starts Xamarin.Forms, Essentials and the configuration manager,
 * then sends URLs from notification extras or from "welravex" deep links to the app's web view as
 * "WebviewLoad" events. A URL that arrives before the Forms application exists, or that cannot be
 * opened yet, is stored under "url" in the "NotificationLibs" shared preferences instead. Activity
 * and permission results are passed on to the libraries that asked for them.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

using QuaviVex.ResourcesManager;

using tougou_core.Configuration;
using tougou_core.Droid;
using tougou_core.Droid.Configuration;

using Xamarin.Forms.Platform.Android;
using tougou_core.Views;
using tougou_core.Models;
using QuaviVex.EventManagerLib;
using Android.Content;
using QuaviVex.PushNotificationLib;
using Plugin.FirebasePushNotification;

namespace tougou_core.Droid
{
    [Activity (Theme = "@style/MainTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
    [IntentFilter (new[] { Android.Content.Intent.ActionView },
                      Categories = new[]
                      {
                        Android.Content.Intent.ActionView,
                        Android.Content.Intent.CategoryDefault,
                        Android.Content.Intent.CategoryBrowsable
                      },
              DataScheme = "welravex")]
	public class MainActivity : FormsAppCompatActivity
    {
        // Set in OnCreate to the most recently created activity; it is null until then.
        public static MainActivity Instance { get; private set; }
		protected override void OnCreate(Bundle savedInstanceState)
		{
            Console.WriteLine("OnCreate");
			base.OnCreate(savedInstanceState);
            // Both static references are set before Forms starts and before LoadApplication, so
            // code run during startup can reach this activity.
            Instance = this;
            ActivityObject.Instance = this;
			Xamarin.Forms.Forms.SetFlags(new string[] {
				"FastRenderers_Experimental"
			});
			Xamarin.Forms.Forms.Init(this, savedInstanceState);

			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // The provider factory gets this activity through a lambda rather than a stored
            // reference.
            ConfigurationManager.Initialize(new AndroidConfigurationStreamProviderFactory(() =>
            {
                return this;
            }));
			
            // Extra set when the activity is launched from a notification tap.
            string url = Intent.GetStringExtra("url");
            if (Xamarin.Forms.Application.Current == null && !string.IsNullOrEmpty(url))
            {
				Console.WriteLine("click notification when app is closed");
                Console.WriteLine(url);
                // The extra is removed once it is copied to preferences, so the intent later
                // passed to ProcessIntent no longer carries it.
                Intent.RemoveExtra("url");
				var editor = GetSharedPreferences("NotificationLibs", FileCreationMode.Private).Edit();
				editor.PutString("url", url);
				editor.Apply();
			}

			LoadApplication(new App());

            // Runs after LoadApplication, so the Forms app exists when the notification is
            // handled.
            FirebasePushNotificationManager.ProcessIntent(this, this.Intent, true);
        }

        public void CheckOpenByDeeplink(Intent intent)
        {
            string deepLinkUrl = intent.DataString;
            if (!string.IsNullOrEmpty(deepLinkUrl))
            {
                string parsedUrl = "/mypage/top/index/";
                if (deepLinkUrl.IndexOf("welravex://service-host.example/mypage") == 0)
                {
                    parsedUrl = "/mypage" + deepLinkUrl.Replace("welravex://service-host.example/mypage", "") + "/";
                }
                var openUrlArgs = new MenuEventArgs();
                openUrlArgs.Items = new MenuItems
                {
                    Url = parsedUrl
                };
                EventManager.Dispatch("WebviewLoad", this, openUrlArgs);
            }
        }
        protected override void OnNewIntent(Intent intent)
        {
            Console.WriteLine("OnNewIntent");
            FirebasePushNotificationManager.ProcessIntent(this, intent, true);
            string url = intent.GetStringExtra("url");

            // The deep link is checked before the url extra, so one intent can dispatch two loads.
            CheckOpenByDeeplink(intent);

            // Any app can send this activity an intent, so only an address of the current site is
            // opened in the web view.
            if (Xamarin.Forms.Application.Current.MainPage is MasterPage && IsSiteAddress(url))
            {
                var openUrlArgs = new MenuEventArgs();
                openUrlArgs.Items = new MenuItems
                {
                    Url = url
                };
                EventManager.Dispatch("WebviewLoad", this, openUrlArgs);
            }
            else if (!string.IsNullOrEmpty(url))
            {
				// Kept for later when the url is not empty but the main page is not a MasterPage
				// or the address is not on the site.
				var editor = GetSharedPreferences("NotificationLibs", FileCreationMode.Private).Edit();
				editor.PutString("url", url);
				editor.Apply();
			}
        }
        /// <summary>
        /// True for a path or address that the main page's web view opens on the current site.
        /// </summary>
        static bool IsSiteAddress(string url)
        {
            return !string.IsNullOrEmpty(url)
                && Uri.TryCreate(BodyView.AddressOf(url), UriKind.Absolute, out var address)
                && address.GetLeftPart(UriPartial.Authority) == new Uri(AppSetting.Config.baseUrl).GetLeftPart(UriPartial.Authority);
        }
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
            // The result is passed on by constructing this object, which is not kept.
            new ResourceActivityFunctionResult(requestCode, resultCode, data);
		}
		public override void OnRequestPermissionsResult (int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			// Essentials receives the permission result before the base handler runs.
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult (requestCode, permissions, grantResults);
		}
    }
}
