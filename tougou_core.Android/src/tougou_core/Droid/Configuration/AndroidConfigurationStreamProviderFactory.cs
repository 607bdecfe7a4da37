/*
 * Lets shared code open the app's config.xml asset, through the activity that the provider returns
 * at each call, not one captured when the factory is built.
 */
using System;
using System.IO;
using Android.App;
using tougou_core.Configuration;

namespace tougou_core.Droid.Configuration
{
    /// <summary>
    /// Opens the config.xml asset of the activity.
    /// </summary>
    public class AndroidConfigurationStreamProviderFactory : IConfigurationStreamProviderFactory
    {
        readonly Func<Activity> activityProvider;

        public AndroidConfigurationStreamProviderFactory(Func<Activity> activityProvider)
        {
            this.activityProvider = activityProvider;
        }

        public Stream OpenConfiguration()
        {
            // The caller owns the returned stream; ConfigurationManager disposes it after reading.
            return activityProvider().Assets.Open("config.xml");
        }
    }
}
