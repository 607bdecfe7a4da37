/*
 * Exposes platform details and a storage update through SystemManager, which looks up the
 * platform's ISystem implementation via Xamarin.Forms DependencyService on every call.
 */
using Xamarin.Forms;

namespace QuaviVex.SystemManager
{
    public class SystemManager
    {
        /// <summary>
        /// Nothing is cached, so each read repeats the lookup and the platform call.
        /// </summary>
        public string CurrentVersion
        {
            get => DependencyService.Get<ISystem>().GetCurrentVersion();
        }
        public string PackageName
        {
            get => DependencyService.Get<ISystem>().GetPackageName();
        }
        public string UserAgent
        {
            get => DependencyService.Get<ISystem>().GetUserAgent();
        }
        /// <summary>
        /// The platform reports an int, turned into a string here.
        /// </summary>
        public string DeviceCode
        {
            get => DependencyService.Get<ISystem>().GetDeviceCode().ToString();
        }

        /// <summary>
        /// Passes Path on and returns the platform's result unchanged.
        /// </summary>
        public bool UpdateStorage(string Path) {
            return DependencyService.Get<ISystem>().UpdateStorage(Path);
        }
    }

    public interface ISystem
    {
        string GetPackageName();
        string GetUserAgent();
        int GetDeviceCode();
        void KillProcess();
        string GetCurrentVersion();
        bool UpdateStorage(string Path);
    }

}
