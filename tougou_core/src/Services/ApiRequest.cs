using System.Collections.Specialized;
using System.Web;
using QuaviVex.RestServiceApi;
using QuaviVex.SystemManager;
using tougou_core.Common.Constants;
using tougou_core.Config;

namespace tougou_core.Services
{
    /// <summary>
    /// A form POST to the app's backend carrying the login token as the site of the current
    /// domain expects it: jwtoken with basic authorization for PW, WS and LC, a bearer token for ForU.
    /// </summary>
    public static class ApiRequest
    {
        public const string NETWORK_ERROR = "通信エラーが発生しました。お手数ですが通信環境の良いところで再度お試しください。";

        public static RestService Create(string url, NameValueCollection form)
        {
            var rest = new RestService
            {
                Url = url,
                Method = "POST",
                Body = form.ToString(),
                BodyType = "application/x-www-form-urlencoded",
                Timeout = 10
            };
            rest.AddHeader("User-Agent", new SystemManager().UserAgent + " Mobile member_app");
            if (Configuration.AppSetting.Config.domain == "ForU")
            {
                rest.AddHeader("Authorization", "Bearer " + AppConst.CERTIFICATE_KEY_VALUE);
            }
            else
            {
                rest.AddHeader("Authorization", AppSetting.HEADER_AUTHORIZATION_VALUE);
                rest.AddHeader("jwtoken", AppConst.CERTIFICATE_KEY_VALUE);
            }
            return rest;
        }

        public static NameValueCollection Form()
        {
            return HttpUtility.ParseQueryString(string.Empty);
        }
    }
}
