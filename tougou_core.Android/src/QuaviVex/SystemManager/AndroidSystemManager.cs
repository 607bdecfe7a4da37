/*
 * Answers system questions for shared code through ISystem, using the application context taken in
 * the constructor. It returns the package name, the default HTTP user agent, the app's version
 * name and a fixed device code, and it can end the process. UpdateStorage opens the given address
 * in whatever app handles it. If no app can, it falls back to the store listing built from the
 * package name.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;

#nullable enable

namespace QuaviVex.SystemManager
{
    public class AndroidSystemManager : ISystem
    {
        private Context context;

        public AndroidSystemManager()
        {
            context = global::Android.App.Application.Context;
        }

        public string GetPackageName()
        {
            return context.PackageName;
        }

        public string GetUserAgent()
        {
            try
            {
                // "http.agent" is the Java system property holding the platform's default agent
                // string; a Java exception yields an empty string instead.
                return Java.Lang.JavaSystem.GetProperty("http.agent");
            }
            catch (Java.Lang.Exception)
            {
                return "";
            }
        }

        public int GetDeviceCode()
        {
            return 2;
        }

        public void KillProcess()
        {
            // Killing the app's own process ends it at once, without running any activity
            // lifecycle callbacks.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            Java.Lang.JavaSystem.Exit(1);
        }

        public string GetCurrentVersion()
        {
            PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            return packageInfo.VersionName;
        }

        public bool UpdateStorage(string Path)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(Path));
                intent.SetFlags(ActivityFlags.NewTask);
                // NewTask is required because the application context is not an activity, and
                // starting an activity from it without this flag throws.
                context.StartActivity(intent);
                return true;
            }
            catch (ActivityNotFoundException)
            {
                Path = "https://play.google.com/store/apps/details?id=" + context.PackageName;
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(Path));
                // ResolveActivity checks that some app can show the store address before starting
                // it. When none can, the method falls through and returns false.
                if (intent.ResolveActivity(context.PackageManager) != null)
                {
                    intent.SetFlags(ActivityFlags.NewTask);
                    context.StartActivity(intent);
                    return true;
                }
            }
            return false;
        }
    }
}
