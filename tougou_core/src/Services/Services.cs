namespace tougou_core.Services
{
    /// <summary>
    /// Platform service, resolved through DependencyService: this device's id.
    /// </summary>
    public interface IDeviceInfo
    {
        string GetDeviceID();
    }
}

namespace Tougou_Core.Services
{
    /// <summary>
    /// Platform service, resolved through DependencyService: shows a local notification that opens
    /// url when tapped.
    /// </summary>
    public interface INotificationManager
    {
        void DisplayNotification(string title, string body, string url);
    }
}
