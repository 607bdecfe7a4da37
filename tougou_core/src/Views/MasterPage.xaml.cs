/*
 * Hosts a BodyView as the page's entire content and wires app-wide behaviour around it through
 * named EventManager events, Firebase push callbacks and a device record on NCMB.Instance. The
 * constructor runs in a fixed order: stop old listeners, store and register the Firebase token for
 * some domains, swap the static push handlers, register this page's listeners, and then start
 * InitNifty on a background task if a login supplied an external id. Menu taps, navigation
 * requests, app resume and home-URL events all arrive as events and are routed to handlers here.
 * Logout clears cookies, stored credentials and tokens. The back button either steps the web view
 * back or offers to exit.
 */
using QuaviVex.EventManagerLib;
using QuaviVex.LocalStorageLib;
using QuaviVex.PushNotificationLib;
using QuaviVex.RestServiceApi.Result;
using QuaviVex.SystemManager;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Web;
using tougou_core.Common.Constants;
using tougou_core.Common.Helpers;
using tougou_core.Config;
using tougou_core.Configuration;
using tougou_core.Models;
using tougou_core.Models.APIsResponse;
using tougou_core.Models.APIsResponse.UserInforResponse;
using tougou_core.Models.CustomEventArgs;
using tougou_core.Services;
using tougou_core.ViewModels;
using Tougou_Core.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace tougou_core.Views
{
	public class MasterPage : ContentPage
	{
		/// <summary>
		/// Same object as Content. processLogout reaches it by casting Content, and the other
		/// handlers use this field directly.
		/// </summary>
		private BodyView BodyContent;
		/// <summary>
		/// Only the first event_set_home_url after a reset is kept, and confirming logout sets it
		/// back to null. The back button treats this URL like the top page.
		/// </summary>
		private string urlHome;
		// The push handlers of the newest main page; each new page replaces them.
		private static FirebasePushNotificationDataEventHandler notificationReceived;
		private static FirebasePushNotificationResponseEventHandler notificationOpened;
		/// <summary>
		/// Covers pwurlext=1 as the first of several parameters, as a later parameter, and as the
		/// only parameter. For example, "x/?a=1&amp;pwurlext=1" misses the first pattern and loses
		/// "&amp;pwurlext=1" to the second, leaving "x/?a=1".
		/// </summary>
		private readonly string[] arrPwurlextReplace = new string[] {
			"pwurlext=1&",
			"&pwurlext=1",
			"?pwurlext=1"
		};
		/// <summary>
		/// Listeners left by an earlier MasterPage are stopped first, and this page registers its
		/// own only after the push handlers are set up.
		/// </summary>
		public MasterPage()
		{
			//lắng nghe event sẽ bị hủy nếu logout
			DestroyListenerEventWhenLogout();
			NavigationPage.SetHasNavigationBar(this, false);
			BodyContent = new BodyView();
			Content = BodyContent;

			//register firebase fcm token
			if (Configuration.AppSetting.Config.domain == "PW" || Configuration.AppSetting.Config.domain == "WS" || Configuration.AppSetting.Config.domain == "LC")
			{

				LocalStorage localStorage = new LocalStorage();
				localStorage.Load("new_firebase_token");
				// ErrorCode 0 is the only case in which the loaded token is used. The token is
				// sent to FCMService with the device id and is also saved as "firebase_token", the
				// key processLogout reads to delete it.
				if (localStorage.ErrorCode == 0)
				{
					string FirebaseTokenNew = localStorage.Result.Value;
					string device_id = DependencyService.Get<IDeviceInfo>().GetDeviceID();
					FCMService fcmService = new FCMService();
					fcmService.insertToken(device_id, FirebaseTokenNew);
					//save token to local db
					Data data = new Data()
					{
						Key = "firebase_token",
						Value = FirebaseTokenNew
					};
					localStorage.Add(data);

				}
			}
			//Firebase bắn thông báo(iOS/Android)
			CrossFirebasePushNotification.Current.OnNotificationReceived -= notificationReceived;
			CrossFirebasePushNotification.Current.OnNotificationOpened -= notificationOpened;
			notificationReceived = (s, p) =>
			{
				// Messages lacking either title or body are dropped. The url key is optional.
				if (p != null && p.Data != null && p.Data.ContainsKey("body") && p.Data.ContainsKey("title"))
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						try
						{
							string title = p.Data["title"].ToString();
							string body = p.Data["body"].ToString();
							string open_url = "";
							// A missing url key makes the indexer throw. The throw is caught here,
							// so the notification is still shown, with an empty url.
							try
							{
								open_url = p.Data["url"].ToString();
							}
							catch (Exception e)
							{
								Console.WriteLine(e);
							}
							// GlobalInstance asks DependencyService for its shared instance rather
							// than a new object on each message.
							INotificationManager notificationManager = DependencyService.Get<INotificationManager>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance);
							if (notificationManager != null)
							{
								notificationManager.DisplayNotification(title, body, open_url);
							}
							else
							{
								System.Console.WriteLine("INotificationManager not found.");
							}
						}
						catch (Exception e)
						{
							Console.WriteLine(e);
						}

					});
				}
			};
			notificationOpened = (s, p) =>
			{
				System.Console.WriteLine("OnNotificationOpenedOnNotificationOpened");
			};
			CrossFirebasePushNotification.Current.OnNotificationReceived += notificationReceived;
			CrossFirebasePushNotification.Current.OnNotificationOpened += notificationOpened;

			registerListenerEvent();

			// After a login, this device is registered at NCMB with the login's external unique id.
			if (LoginService.ExternalUniqueID != null)
			{
				string externalUniqueID = LoginService.ExternalUniqueID;
				NCMB.Instance.ApplicationKey = Config.AppSetting.NCMB_APPLICATION_KEY;
				NCMB.Instance.ClientKey = Config.AppSetting.NCMB_CLIENT_KEY;
				// InitNifty makes its server calls synchronously, so it runs off the constructor's
				// thread. The external id is copied into a local first so the task uses the value
				// read at construction time.
				Task.Run(() => InitNifty(externalUniqueID));
			}
		}

		/// <summary>
		/// Does nothing unless Play Services reports Success and the network is connected. With no
		/// ObjectID, it deletes every server object matching this package name and UDID, saves the
		/// external id locally and creates a fresh object. With an ObjectID, it writes to the
		/// server only when the stored id is missing or differs.
		/// </summary>
		public void InitNifty(string ExternalUniqueID)
		{
			if (NotificationCenter.Instance.IsPlayServicesAvailable().StatusCode == StatusCode.Success && AppConst.IsNetworkConnected)
			{
				LocalStorage localStorage = new LocalStorage();
				if (string.IsNullOrEmpty(NCMB.Instance.ObjectID))
				{
					string UDID = DependencyService.Get<IDeviceInfo>().GetDeviceID();
					string PackageName = new SystemManager().PackageName;
					JObject queryData = new JObject
					{
						{ "packageName", PackageName },
						{ "UDID", UDID },
					};
					//fetch object from server
					NCMB.Instance.FetchByConditions(queryData);
					//delete object from server if query has object result
					if (NCMB.Instance.Result.StatusCode == StatusCode.Success && NCMB.Instance.Result.Data != null)
					{
						// The response must be a JSON object. Each element of its "results" array
						// is deleted by objectId, so two matches mean two Delete calls before
						// Create.
						JObject jsonArrResults = JObject.Parse(NCMB.Instance.Result.Data.ToString());
						JArray jsonArr = null;
						if (jsonArrResults["results"] != null)
						{
							jsonArr = JArray.Parse(jsonArrResults["results"].ToString());
						}
						if (jsonArr != null && jsonArr.Count > 0)
						{
							for (int i = 0; i < jsonArr.Count; i++)
							{
								NCMB.Instance.Delete(jsonArr[i]["objectId"].ToString());
							}
						}
					}

					//add new object
					Data data = new Data()
					{
						Key = "external_unique_id",
						Value = ExternalUniqueID
					};
					localStorage.Add(data);
					// The three keys are allowed before their values are put, and Create sends
					// them together.
					NCMB.Instance.AddAllowKey("external_unique_id");
					NCMB.Instance.AddAllowKey("UDID");
					NCMB.Instance.AddAllowKey("packageName");
					NCMB.Instance.Put("external_unique_id", ExternalUniqueID);
					NCMB.Instance.Put("UDID", UDID);
					NCMB.Instance.Put("packageName", PackageName);
					NCMB.Instance.Create();
				}
				else
				{
					localStorage.Load("external_unique_id");
					// A failed load counts as a change, so a missing local id also triggers
					// Update.
					if (localStorage.ErrorCode != 0 || ExternalUniqueID != localStorage.Result.Value)
					{
						//update pushevent db
						Data data = new Data()
						{
							Key = "external_unique_id",
							Value = ExternalUniqueID
						};
						localStorage.Update(data);
						NCMB.Instance.Put("external_unique_id", ExternalUniqueID);
						NCMB.Instance.Update();
					}
				}
			}
		}

		private void notificationCenter_OnMessageReceived(object sender, EventArgs e)
		{
		}

		private void myHandleShowMenu(object sender, EventArgs e)
		{
			BodyContent.ShowMenu();
		}

		private void myHandleCloseMenu(object sender, EventArgs e)
		{
			BodyContent.HideMenu();
		}

		/// <summary>
		/// The checks run in order and the first match wins. An item with both Script and Url
		/// therefore runs the script, and logout and paging ignore Script and Url entirely.
		/// </summary>
		private async void myHandleMenuTap(object sender, EventArgs e)
		{
			MenuEventArgs listen = (MenuEventArgs)e;

			// ACTION : LOGOUT //
			if (listen.Items.Action == "logout")
			{
				await actionLogout();
			}
			// ACTION : PAGING ONLINE //
			else if (listen.Items.Action == "paging")
			{
				Application.Current.MainPage = new PagingPage();
			}
			// ACTION : LEGACY ONLINE //
			else if (!string.IsNullOrEmpty(listen.Items.Script))
			{
				EventManager.Dispatch("WebviewLoadScript", this, listen);
			}
			else if (!string.IsNullOrEmpty(listen.Items.Url))
			{
				BodyViewModel bodyViewModel = new BodyViewModel();
				//メニューのURLが終わり https://xxxxxxx-xx.net/?pwurlext=1
				if (bodyViewModel.isDomainRootUrl(listen.Items.Url))
				{
					if (bodyViewModel.haveString(listen.Items.Url, "pwurlext"))
					{
						processOpenBrowser(listen.Items.Url);
						return;
					}
				}
				EventManager.Dispatch("WebviewLoad", this, e);
			}
		}

		/// <summary>
		/// Only asks for confirmation. Choosing the right button dispatches GoToLoginPage, which
		/// this page handles through myHandleMasterPageLogOut and processLogout to do the actual
		/// cleanup.
		/// </summary>
		private async Task actionLogout()
		{
			Command OkClick = new Command(() =>
			{
				urlHome = null;
				MasterPageView.PopupView.ClosePopups();
				EventManager.Dispatch("GoToLoginPage", this, null);
			});

			Command DenyClick = new Command(() =>
			{
				MasterPageView.PopupView.ClosePopups();
			});

			MasterPageView.PopupView.Popup = new MasterPageView.PopupModel
			{
				ShowHeader = false,
				Message = LanguageHelper.GetString("ログアウトしてもよろしいですか？", true),
				ButtonLeft = new MasterPageView.ButtonPopUp { Text = "いいえ", Visible = true, Command = DenyClick },
				ButtonRight = new MasterPageView.ButtonPopUp { Text = "はい", Visible = true, Command = OkClick },
			};
			await MasterPageView.PopupView.OpenPopups(false);
		}

		//Redirect Forget Password Page Event
		private void redirectForgetPasswordPage(object sender, EventArgs e)
		{
			Application.Current.MainPage = new ResetPasswordPage(false);
		}

		//Logout Master Page
		private void myHandleMasterPageLogOut(object sender, EventArgs e)
		{
			processLogout();
		}

		/// <summary>
		/// Each name and key pair here matches a StopListen call in DestroyListenerEventWhenLogout,
		/// so the next MasterPage can remove these listeners.
		/// </summary>
		private void registerListenerEvent()
		{
			EventManager.Listen("ShowMenu", myHandleShowMenu, "ShowMenu");
			EventManager.Listen("CloseMenu", myHandleCloseMenu, "CloseMenu");
			EventManager.Listen("GoToSubWebViewPage", myHandleOpenSubWebView, null);
			EventManager.Listen("MenuTapEvent", myHandleMenuTap, "MenuTapEvent");
			EventManager.Listen("GoToLoginPage", myHandleMasterPageLogOut, null);
			EventManager.Listen("GoToForgetPasswordPage", redirectForgetPasswordPage, null);
			EventManager.Listen("app_resume", checkUpdateVersion, null);
			EventManager.Listen("event_set_home_url", setHomeUrl, null);
		}

		private void DestroyListenerEventWhenLogout()
		{
			EventManager.StopListen("ShowMenu", "ShowMenu");
			EventManager.StopListen("CloseMenu", "CloseMenu");
			EventManager.StopListen("MenuTapEvent", "MenuTapEvent");
			EventManager.StopListen("WebviewLoad", null);
			EventManager.StopListen("GoToForgetPasswordPage", null);
			EventManager.StopListen("GoToSubWebViewPage", null);
			EventManager.StopListen("app_resume", null);
			EventManager.StopListen("WebviewLoadScript", "WebviewLoadScript");
			EventManager.StopListen("GoToLoginPage", null);
			EventManager.StopListen("event_set_home_url", null);
		}

		private void myHandleOpenSubWebView(object sender, EventArgs e)
		{
			SubWebViewArgs Params = e as SubWebViewArgs;
			Application.Current.MainPage = new SubWebViewPage(Params.Url);
		}

		private void processLogout()
		{
			// Relies on the constructor having set Content to a BodyView.
			MainWebView webView = ((BodyView)Content).GetMainWebView();
			LocalStorage localStorage = new LocalStorage();

			//Firebase FCM
			FCMService fcmService = new FCMService();

			// All storage deletes, the switch to LoginPage and the token removal run inside the
			// callback given to DestroyCookies, not before that call returns.
			webView.DestroyCookies(() =>
			{
				localStorage.Delete("encrypted_username");
				localStorage.Delete("encrypted_password");
				localStorage.Delete("certificate");
				localStorage.Delete("external_unique_id");
				localStorage.Delete(Config.AppSetting.MENU_JSON_DATA);
				localStorage.Delete("contractno");
				localStorage.Delete("user_system");
				localStorage.Delete("deal_count");
				//to login page
				Application.Current.MainPage = new LoginPage();

				NCMB.Instance.Delete();

				//get token
				localStorage.Load("firebase_token");
				// The server-side token is deleted only when a non-empty token was stored, and the
				// local key is removed afterwards.
				if (localStorage.ErrorCode == 0 && !string.IsNullOrEmpty(localStorage.Result.Value))
				{
					string DEVICE_ID = DependencyService.Get<IDeviceInfo>().GetDeviceID();
					fcmService.deleteToken(DEVICE_ID, localStorage.Result.Value);
					// delete token firebase
					localStorage.Delete("firebase_token");
				}
			});
		}

		/// <summary>
		/// Flags the page as loaded for AlertHelper. On iOS it applies either fixed safe insets or
		/// the platform safe area. The version check runs on every appearance as well as on each
		/// app_resume event.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			AlertHelper.isPageLoaded = true;
			if (Device.RuntimePlatform == Device.iOS)
			{
				if (AppConst.IS_IOS_VER_10)
				{
					Padding = AppConst.SAFE_INSETS;
				}
				else
				{
					On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
				}
			}
			checkUpdateVersion(null, null);
		}

		private void checkUpdateVersion(object sender, EventArgs e)
		{
			VersionViewModel versionViewModel = new VersionViewModel();
			versionViewModel.UpdateVesion(Config.AppSetting.Version_Api_Response);
		}

		private void setHomeUrl(object sender, EventArgs e)
		{
			var model = e as HomeUrlEventArgs;
			if (string.IsNullOrEmpty(urlHome))
			{
				urlHome = model.Url;
			}
		}

		protected override bool OnBackButtonPressed()
		{

			// Returns true at once so the system back action is suppressed. The real decision is
			// made later on the main thread, once the web view has reported its location.
			Device.BeginInvokeOnMainThread(async () =>
			{
				string currentUrl = await BodyContent.GetMainWebView().EvaluateJavaScriptAsync("window.location.href;");
				BodyViewModel viewModel = new BodyViewModel();
				// haveString checks whether the current URL includes the top-page URL or the saved
				// home URL. If so, an exit prompt is shown, and the right button ends the process
				// on Android only; elsewhere it just closes the popup.
				if (viewModel.haveString(currentUrl, Configuration.AppSetting.Config.baseTopPageUrl)
					||
					(!string.IsNullOrEmpty(urlHome) && viewModel.haveString(currentUrl, urlHome)))
				{
					Command leftClick = new Command(() =>
					{
						MasterPageView.PopupView.ClosePopups();
					});

					Command rightClick = new Command(() =>
					{
						MasterPageView.PopupView.ClosePopups();
						if (Device.RuntimePlatform == Device.Android)
							DependencyService.Get<ISystem>().KillProcess();
					});
					MasterPageView.PopupView.Popup = new MasterPageView.PopupModel
					{
						ShowHeader = false,
						Message = LanguageHelper.GetString("アプリを終了しますか？", true),
						ButtonLeft = new MasterPageView.ButtonPopUp { Text = "いいえ", Visible = true, Command = leftClick },
						ButtonRight = new MasterPageView.ButtonPopUp { Text = "はい", Visible = true, Command = rightClick },
					};

					await MasterPageView.PopupView.OpenPopups(false);
				}
				else
				{
					BodyContent.GetMainWebView().Eval("window.history.back();");
				}
			});
			return true;
		}

		//外部ブラウザ起動
		private async void processOpenBrowser(string url)
		{
			try
			{
				//""削除
				url = clearPwurlext(url);
				//URLにOTPを付ける。書式："{URL}/otp/{OTP}
				url = await concatStrOTP(url);

				//外部URLを開く 
				await Launcher.OpenAsync(url);
			}
			catch (Exception ex)
			{
				System.Console.Write(ex);
			}
		}

		//クエリストリングパラメータ除去
		private string clearPwurlext(string url)
		{
			foreach (string s in arrPwurlextReplace)
			{
				url = url.Replace(s, "");
			}
			return url;
		}

		//OTPを結合
		private async Task<string> concatStrOTP(string url)
		{
			// Returns the URL unchanged when no OTP data comes back or Message is not empty.
			// Otherwise it appends "otp/{OTP}", so "x/" with OTP 123 becomes "x/otp/123".
			var resultOTP = await getOTP();
			if (resultOTP == null || resultOTP.Message != "")
			{
				return url;
			}
			return url + string.Format("otp/{0}", resultOTP.OTP);
		}

		//OTP取得
		private async Task<Models.APIsResponse.UserInforResponse.OTPInfoData> getOTP()
		{
			// ParseQueryString on an empty string yields a writable collection whose ToString
			// gives a URL-encoded form body such as "username=...&password=...". The stored
			// encrypted values are sent as they are, and null is returned if either value is
			// missing or the request reports errors.
			NameValueCollection BodyData = HttpUtility.ParseQueryString(string.Empty);
			LocalStorage localStorage = new LocalStorage();
			localStorage.Load("encrypted_username");
			if (localStorage.Result == null || localStorage.Result.ErrorCode != 0)
			{
				return null;
			}
			BodyData["username"] = localStorage.Result.Value;
			localStorage.Load("encrypted_password");
			if (localStorage.Result == null || localStorage.Result.ErrorCode != 0)
			{
				return null;
			}
			BodyData["password"] = localStorage.Result.Value;
			//Request
			QuaviVex.RestServiceApi.Result.DataResult<APIResponse<Models.APIsResponse.UserInforResponse.OTPInfoData>> userInforResult = await new QuaviVex.RestServiceApi.RestService
			{
				Url = "https://mypage-service.example/mypage/api_server/otp_login",
				Method = "Post",
				Body = BodyData.ToString(),
				BodyType = "application/x-www-form-urlencoded",
				Timeout = 10
			}.AddHeader("User-Agent", DependencyService.Get<ISystem>().GetUserAgent() + " Mobile member_app")
			.AddHeader("Authorization", Config.AppSetting.HEADER_AUTHORIZATION_VALUE).Run<APIResponse<Models.APIsResponse.UserInforResponse.OTPInfoData>>();

			if (userInforResult.HasErrors)
			{
				return null;
			}

			return userInforResult.Target.ReturnValue;
		}

	}
}
