/*
 * Asks the server which header images belong to a configured version, and downloads a list of
 * header logo images into the user's documents folder. The lookup posts a form with one "version"
 * field and gives back the parsed response or null. The download needs the image names as one
 * comma-separated string and a version number for the folder.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using QuaviVex.ResourcesManager;
using QuaviVex.RestServiceApi;
using QuaviVex.SystemManager;
using Newtonsoft.Json;
using tougou_core.Config;
using tougou_core.Models;
using tougou_core.Models.APIsResponse;

namespace tougou_core.ViewModels
{
    public class ResourceVersionViewModel
    {
        SystemManager systemManager;
        public ResourceVersionViewModel()
        {
            systemManager = new SystemManager();
        }

        public async Task<APIResponse<ResourceVersionApiResponse>> GetListImageByVesionAsync()
        {
            // An empty parsed query is an editable collection whose ToString yields form encoding
            // such as "version=...", matching the BodyType below.
            var query = HttpUtility.ParseQueryString(string.Empty);
            query["version"] = AppSetting.DEFAULT_IMAGE_RESOURCE_VERSION;
            var restService = new RestService() { Method = "Post", Url = "https://water-service.example/mypage/api_server/get_image_version", Body = query.ToString(), BodyType = "application/x-www-form-urlencoded", Timeout = 10};
            var resourceVersionResponse = await restService.Run<APIResponse<ResourceVersionApiResponse>>();
            // Errors are not thrown here; callers receive null and must check for it.
            if(!resourceVersionResponse.HasErrors)
            {
                return resourceVersionResponse.Target;
            }
            return null;
        }

        /// <summary>
        /// Downloads the images one by one; true when every one was saved.
        /// </summary>
        public async Task<bool> DownloadAndSaveImageAsync(string resourceVersion, int targetVersion)
        {
            // The input is a comma-separated list, e.g. "a.png,b.png" gives header_logo_a.png and
            // header_logo_b.png; spaces after commas stay in the names, and an empty list saves
            // nothing.
            string[] listResourceName = resourceVersion.Split(',', StringSplitOptions.RemoveEmptyEntries);
            // The version becomes a path segment, e.g. targetVersion 3 gives ".../header/3/".
            var imageResourceUrl = "https://water-service.example/public/mypage/img/header/" + targetVersion + "/";

            var imageResource = new XResourceImage(null) {
                Path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };

            bool saved = true;
            // The &= keeps the loop going after a failure, so every image is still attempted; one
            // false makes the result false, and an empty list returns true.
            foreach(var imageName in listResourceName)
                saved &= await imageResource.UpdateByPath(imageName, imageResourceUrl + "header_logo_" + imageName, true);
            return saved;
        }
    }
}
