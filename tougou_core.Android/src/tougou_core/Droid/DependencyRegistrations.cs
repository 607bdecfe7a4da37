using Xamarin.Forms;

[assembly: Dependency(typeof(QuaviVex.PushNotificationLib.PushNotification))]
[assembly: Dependency(typeof(QuaviVex.SystemManager.AndroidSystemManager))]
[assembly: Dependency(typeof(QuaviVex.ResourcesManager.AndroidResourceManager))]
[assembly: Dependency(typeof(tougou_core.Droid.Services.AndroidNetwork))]
[assembly: Dependency(typeof(tougou_core.Droid.Services.AndroidDeviceInfo))]
[assembly: Dependency(typeof(tougou_core.Droid.Services.AndroidNotificationManager))]
