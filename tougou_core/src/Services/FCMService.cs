/*
 * Registers or removes a device's push token at the backend by posting device_id and
 * firebase_token through ApiRequest to a fixed path under the configured base URL. Either call
 * gives true only when the request has no errors and the response result is "0".
 */
using System.Threading.Tasks;
using tougou_core.Models.APIsResponse;

namespace tougou_core.Services
{
    /// <summary>
    /// Registers this device's push token with the app's backend, and removes it at logout.
    /// </summary>
    public class FCMService
    {
        public Task<bool> insertToken(string deviceId, string firebaseToken)
        {
            return Send("/mypage/api_server/insert_token", deviceId, firebaseToken);
        }

        public Task<bool> deleteToken(string deviceId, string firebaseToken)
        {
            return Send("/mypage/api_server/delete_token", deviceId, firebaseToken);
        }

        async Task<bool> Send(string path, string deviceId, string firebaseToken)
        {
            var form = ApiRequest.Form();
            form["device_id"] = deviceId;
            form["firebase_token"] = firebaseToken;
            var result = await ApiRequest.Create(Configuration.AppSetting.Config.baseUrl + path, form).Run<APIResponse<object>>();
            return !result.HasErrors && result.Target.Result == "0";
        }
    }
}
