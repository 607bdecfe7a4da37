/*
 * Holds the app's event names, local-storage keys and deep link parts as constants. It also has
 * static fields that serve as shared mutable state across pages, such as the network flag, the iOS
 * 10 flag and the certificate value.
 */
namespace tougou_core.Common.Constants
{
    public class AppConst
    {
        public const string STORAGE_RESOURCE_TEXT_NAME = "resource_text";
        public const string EVENT_LOAD_RESOURCE = "load_resource";
        public const string EVENT_LOAD_IMAGE = "load_image";
        public const string EVENT_WEB_VIEW_LOAD = "WebviewLoad";
        public const string EVENT_GO_TO_LOGIN_PAGE = "GoToLoginPage";
        public const string EVENT_APP_RESUME = "app_resume";
        public const string STORAGE_NEW_FIREBASE_TOKEN_KEY = "new_firebase_token";
        /// <summary>
        /// Key under which the login certificate is stored; it is deleted whenever a login check in
        /// App fails.
        /// </summary>
        public const string STORAGE_TOKEN_KEY = "certificate";
        public const string USER_NAME_LOGIN = "mp_param_name";
        public const string PASSWORD_LOGIN = "mp_param_pass";
        public const string ENCRYPTED_USER_NAME_LOGIN = "encrypted_username";
        public const string ENCRYPTED_PASSWORD_LOGIN = "encrypted_password";
        public const string STORAGE_SAVE_USER_ID_KEY = "saveuserid";
        public const string STORAGE_PUSH_CONNECTING_KEY = "push_connecting";
        public const string STORAGE_DISPLAY_PREMIUM_MALL = "displaypremiummall";
        public const string TOS_SETDEAL_KEY = "is_set_deal";
        /// <summary>
        /// Key for the login age limit in days; a stored -1 means no limit.
        /// </summary>
        public const string OVER_TIME_LATE = "over_time_late";
        /// <summary>
        /// Key for the stored login time that the age limit is counted from.
        /// </summary>
        public const string CURRETN_TIME_LOGIN = "CurrentTimeLogin";
        public const string STORAGE_USER_SISTEM_KEY = "user_system";
        public const string CURRENT_IMAGE_VERSION_KEY = "curr_image_version";
        public const string VERSION_RESOURCE_KEY = "version_resource";
        public const string DEEPLINK_SCHEMA = "exampleapp";
        public const string DEEPLINK_HOST = "app.example";
        public const string MYPAGE_PATH = "/mypage";
        public static string CHANGE_PAGE_TYPE = "";
        public static bool ON_TOP_PAGE = false;
        public static bool IS_IOS_VER_10 = false;
        /// <summary>
        /// Padding under the status bar, used on iOS 10 where the platform safe area is missing.
        /// </summary>
        public static Xamarin.Forms.Thickness SAFE_INSETS = new Xamarin.Forms.Thickness(0, 20, 0, 0);
        /// <summary>
        /// Written by App.checkNetwork on start, on resume and on each connectivity change.
        /// </summary>
        public static bool IsNetworkConnected = false;
        public static int TIME_SPLASH = 2000;
        public static bool ERROR_SPLASH = false;

        private static AppConst instance = null;
        /// <summary>
        /// Creates the instance on the first call. Every member here is static, so the instance
        /// holds no state of its own.
        /// </summary>
        public static AppConst GetInstance()
        {
            if (instance == null)
            {
                instance = new AppConst();
            }

            return instance;
        }

        private static string certificate_key;
        /// <summary>
        /// Set by App when a stored certificate is found; a null or empty value makes OnResume send
        /// the login event.
        /// </summary>
        public static string CERTIFICATE_KEY_VALUE
        {
            set
            {
                certificate_key = value;
            }
            get
            {
                return certificate_key;
            }
        }
    }
}
