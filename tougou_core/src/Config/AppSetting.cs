/*
 * Holds app-wide constants and mutable static values: credentials, result and version-check codes,
 * icon codes, colors and login fields. MenuViewModel imports these statically, while the separate
 * tougou_core.Configuration.AppSetting holds the loaded configuration.
 */
using System;
using System.Text;
using tougou_core.Models.APIsResponse;

namespace tougou_core.Config
{
    public class AppSetting
    {
        #region Const & Static Variables

        // Basic 認証の資格情報
        public const string KEY_TOKEN_RENDER = "YOUR_BASIC_AUTH_USER:YOUR_BASIC_AUTH_PASSWORD";
        // NCMB のキーと保存する資格情報の AES キー
        public const string NCMB_APPLICATION_KEY = "YOUR_NCMB_APPLICATION_KEY";
        public const string NCMB_CLIENT_KEY = "YOUR_NCMB_CLIENT_KEY";
        public const string KEY_AES_CREDENTIALS = "YOUR_AES_KEY_PLACEHOLDER_32BYTES";

        /// <summary>
        /// Codes are compared as strings, so "1" and "01" are different values.
        /// </summary>
        public const string ERROR_CODE_SUCCESS = "0";
        public const string ERROR_CODE_GO_LOGIN_SCREEN = "01";
        public const string ERROR_CODE_GO_FORGOT_PASS_SCREEN = "02";
        public const string CHECK_VERSION_OK = "0";
        public const string CHECK_VERSION_UPDATE = "1";
        public const string CHECK_VERSION_MAINTENANCE = "2";
        public static VersionApiResponse Version_Api_Response;
        /// <summary>
        /// Recomputed on each read as "Basic " plus the Base64 of the UTF-8 user:password string,
        /// the HTTP Basic scheme; MenuViewModel sends it for the PW, WS and LC domains.
        /// </summary>
        public static string HEADER_AUTHORIZATION_VALUE
        {
            get
            {
                return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(KEY_TOKEN_RENDER));
            }
        }
        public static string IMAGE_HOME = "\uf015";
        public static string IMAGE_CLOSE = "\uf057";
        /// <summary>
        /// Unlike the two escaped values above, this is a plain code string, which
        /// MenuViewModel.getUnicode maps to its character.
        /// </summary>
        public static string IMAGE_ARROW = "f138";
        #endregion

        #region Const Variables

        /// <summary>db json data</summary>
        public static string MENU_JSON_DATA = "MenuJsonData";

        public static string TextColor = "#28bee8";
        #endregion

        public static string BlackColor = "Black";
        public static string LOGIN_USER_NAME = "";
        public static string LOGIN_PASSWORD = "";
        public static string LOGIN_DEAL_NO = "";
        public static string DEFAULT_IMAGE_RESOURCE_VERSION = "0";
    }
}
