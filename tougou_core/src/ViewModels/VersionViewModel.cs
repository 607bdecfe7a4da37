using Newtonsoft.Json;
using QuaviVex.EventManagerLib;
using QuaviVex.RestServiceApi;
using QuaviVex.SystemManager;
using tougou_core.Common.Constants;
using tougou_core.Common.Helpers;
using tougou_core.Config;
using tougou_core.Models.APIsResponse;
using tougou_core.Models.CustomeEventArgs;
using tougou_core.Services;
using tougou_core.Views.MasterPageView;
using Xamarin.Forms;

namespace tougou_core.ViewModels
{
    /// <summary>
    /// The versions of the app and of its downloaded resources, and the notices they call for.
    /// </summary>
    public class VersionViewModel
    {
        public const string PAGE_CONFIG_URL = "https://water-service.example/mypage/api_server/get_page_config";

        /// <summary>
        /// Fetches the page config and raises load_resource and load_image with its versions; a
        /// failed fetch raises nothing.
        /// </summary>
        public void LoadPageConfig()
        {
            var result = new RestService { Url = PAGE_CONFIG_URL, Method = "POST", Timeout = 10 }.Run<APIResponse<PageConfig>>().Result;
            if (result.HasErrors || result.Target.ReturnValue?.ConfigValue == null)
            {
                return;
            }
            var versions = JsonConvert.DeserializeObject<PageConfigVersionArgs>(result.Target.ReturnValue.ConfigValue);
            EventManager.Dispatch(AppConst.EVENT_LOAD_RESOURCE, this, versions);
            EventManager.Dispatch(AppConst.EVENT_LOAD_IMAGE, this, versions);
        }

        /// <summary>
        /// Asks the backend how this app version stands; null when it can't be asked.
        /// </summary>
        public VersionApiResponse CompareVesion()
        {
            var system = new SystemManager();
            var form = ApiRequest.Form();
            form["version"] = system.CurrentVersion;
            form["device"] = system.DeviceCode;
            var result = new RestService
            {
                Url = Configuration.AppSetting.Config.Api.versionUrl,
                Method = "POST",
                Body = form.ToString(),
                Timeout = 10
            }.AddHeader("Authorization", AppSetting.HEADER_AUTHORIZATION_VALUE).Run<VersionApiResponse>().Result;
            return result.HasErrors ? null : result.Target;
        }

        /// <summary>
        /// Shows the update notice, whose button opens the store, or the maintenance notice;
        /// nothing when the version is current.
        /// </summary>
        public void UpdateVesion(VersionApiResponse response)
        {
            if (response == null || response.Result == AppSetting.CHECK_VERSION_OK)
            {
                return;
            }
            var isUpdate = response.Result == AppSetting.CHECK_VERSION_UPDATE;
            if (!isUpdate && response.Result != AppSetting.CHECK_VERSION_MAINTENANCE)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                var system = new SystemManager();
                PopupView.Popup = new PopupModel
                {
                    Notice = response.Value?.Title,
                    Message = LanguageHelper.GetString(response.Value?.Detail, true),
                    ButtonCenter = isUpdate
                        ? new ButtonPopUp { Text = "アップデート", Visible = true, Command = new Command(() => system.UpdateStorage("market://details?id=" + system.PackageName)) }
                        : new ButtonPopUp { Text = "はい", Visible = true, Command = new Command(() => PopupView.ClosePopups()) }
                };
                await PopupView.OpenPopups(false);
            });
        }
    }
}
