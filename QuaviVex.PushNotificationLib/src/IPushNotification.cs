/*
 * Platform contract for the push service, resolved through DependencyService by NotificationCenter
 * and NCMB. Init runs once on first NotificationCenter access, and every other member except
 * DeleteRichURL reports back in a DataResult<string>.
 */
namespace QuaviVex.PushNotificationLib
{
    public interface IPushNotification
    {
        void Init();
        DataResult<string> GetToken();
        DataResult<string> CreateTopic(string name);
        DataResult<string> UnSubscribeTopic(string name);
        DataResult<string> IsPlayServicesAvailable();
        DataResult<string> CreateNotificationChannel(string channelId, string name, string description);
        DataResult<string> DeleteNotificationChannel(string channelId);
        DataResult<string> GetAppVersion();
        DataResult<string> GetBuildNumber();
        DataResult<string> GetAppName();
        DataResult<string> GetDeviceType();
        DataResult<string> GetRichURL();
        void DeleteRichURL();
    }
}
