// Stand-in for the Android OS classes the app uses (Mono.Android): only the members it calls,
// backed by this machine (files in the device data folder, the head's manifest and assets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public static class Application
    {
        public static Content.Context Context { get; } = new Content.Context();
    }

    public class Activity : Content.Context
    {
        bool paused;

        public Content.Intent Intent { get; set; }

        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnNewIntent(Content.Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Content.Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }

        internal void PerformCreate() => OnCreate(null);
        internal void PerformStart() => OnStart();
        internal void PerformNewIntent(Content.Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Content.Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void PerformResume()
        {
            OnResume();
            paused = false;
        }

        public void PerformPause()
        {
            if (!paused)
            {
                paused = true;
                OnPause();
            }
        }

        /// <summary>A chooser waits for the device's answer (a picked file or a cancel).</summary>
        public void StartActivityForResult(Content.Intent intent, int requestCode)
        {
            // Android would start the chooser here; this stub only records the caller and request
            // code, replacing any earlier pending one, and waits for the device to answer.
            DeviceHost.PendingChooser = (this, requestCode);
            DeviceHost.Log("chooser opens: " + intent.Title);
        }
    }

    public class Service : Content.Context
    {
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel
    {
        /// <summary>
        /// The importance is dropped here, while Android keeps it on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public class PendingIntent
    {
        public Content.Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Content.Context context, int requestCode, Content.Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { Intent = intent };
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728, Immutable = 67108864 }

    public class Notification
    {
        internal string Title, Text;
        internal PendingIntent ContentIntent;

        public class Builder
        {
            readonly Notification notification = new Notification();

            /// <summary>
            /// channelId is ignored, so Notify shows the notification even for a channel never
            /// created or since deleted, which Android 8 and later does not post.
            /// </summary>
            public Builder(Content.Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// The icon is ignored here, whereas Android rejects a notification posted without a
            /// valid small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            /// <summary>
            /// Ignored here; on Android an auto-cancel notification leaves the shade when tapped.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }

    /// <summary>The device's notification shade.</summary>
    public class NotificationManager
    {
        internal static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels) Channels[channel.Id] = channel;
        }

        public void DeleteNotificationChannel(string channelId)
        {
            lock (Channels) Channels.Remove(channelId);
        }

        public void Notify(int id, Notification notification)
        {
            DeviceHost.Show(new ShownNotification { Id = id, Title = notification.Title, Text = notification.Text, ContentIntent = notification.ContentIntent?.Intent });
        }

        public void CancelAll()
        {
            lock (DeviceHost.Notifications) DeviceHost.Notifications.Clear();
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 268435456, ClearTop = 67108864, SingleTop = 536870912 }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Context
    {
        public const string NotificationService = "notification";

        static readonly App.NotificationManager notificationManager = new App.NotificationManager();

        /// <summary>The head's AndroidManifest.xml, beside the app's assemblies.</summary>
        internal static XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public string PackageName => (string)Manifest.Attribute("package");
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public PM.ApplicationInfo ApplicationInfo { get; } = new PM.ApplicationInfo();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        /// <summary>
        /// Only the notification service exists here; any other name gives null.
        /// </summary>
        public object GetSystemService(string name) => name == NotificationService ? notificationManager : null;

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        /// <summary>A view intent of a web address goes to the device's browser; nothing else handles one.</summary>
        public void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionView && intent.Data != null && (intent.Data.Scheme == "https" || intent.Data.Scheme == "http"))
            {
                DeviceHost.OpenInBrowser(intent.DataString);
                return;
            }
            throw new ActivityNotFoundException("No Activity found to handle " + intent.Action + " " + intent.DataString);
        }
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
    }

    /// <summary>Preferences of one name, kept in shared_prefs/NAME.json of the device data folder.</summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object gate = new object();
        readonly string file;
        readonly List<Action<Dictionary<string, string>>> edits = new List<Action<Dictionary<string, string>>>();

        public SharedPreferences(string name)
        {
            file = Path.Combine(Directory.CreateDirectory(Path.Combine(DeviceHost.DataDir, "shared_prefs")).FullName, name + ".json");
        }

        Dictionary<string, string> Read() => File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();

        public ISharedPreferencesEditor Edit() => new SharedPreferences(Path.GetFileNameWithoutExtension(file));

        public string GetString(string key, string defValue)
        {
            lock (gate) return Read().TryGetValue(key, out var value) && value != null ? value : defValue;
        }

        public ISharedPreferencesEditor PutString(string key, string value) { edits.Add(all => all[key] = value); return this; }

        public ISharedPreferencesEditor Remove(string key) { edits.Add(all => all.Remove(key)); return this; }

        /// <summary>
        /// Edits reach the file synchronously here; Android's Apply updates memory at once and
        /// writes to disk in the background.
        /// </summary>
        public void Apply()
        {
            lock (gate)
            {
                var all = Read();
                edits.ForEach(edit => edit(all));
                File.WriteAllText(file, JsonSerializer.Serialize(all));
            }
        }
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(Context context, Type type) { Component = type; }

        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; private set; }
        public Type Component { get; }
        public Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        internal string Title;
        public IDictionary<string, string> Extras => extras;

        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
        public void RemoveExtra(string name) => extras.Remove(name);

        /// <summary>Only the browser resolves, and only web addresses.</summary>
        public ComponentName ResolveActivity(PM.PackageManager packageManager)
        {
            return Action == ActionView && Data != null && (Data.Scheme == "https" || Data.Scheme == "http") ? new ComponentName("browser") : null;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            // Android carries the target intent inside the chooser; here only its type and the
            // title are kept.
            var chooser = new Intent(ActionChooser) { Title = title };
            chooser.Type = target.Type;
            return chooser;
        }
    }

    public class ComponentName
    {
        public ComponentName(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Content addresses content://storage/PATH name files of the device's storage folder.</summary>
    public class ContentResolver
    {
        static string FileOf(Net.Uri uri)
        {
            var text = uri.ToString();
            const string prefix = "content://storage/";
            if (!text.StartsWith(prefix)) throw new FileNotFoundException(text);
            return Path.Combine(DeviceHost.StorageDir, text.Substring(prefix.Length));
        }

        /// <summary>
        /// Projection, selection and sort order are ignored; the cursor holds only the display
        /// name, and a missing file gives null.
        /// </summary>
        public Database.ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var file = FileOf(uri);
            return File.Exists(file) ? new Database.Cursor(new[] { Provider.IOpenableColumns.DisplayName }, new[] { Path.GetFileName(file) }) : null;
        }

        public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(FileOf(uri));
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// packageName and flags are ignored and the app's own manifest is always read, where
        /// Android throws NameNotFoundException for an unknown package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Context.Manifest;
            return new PackageInfo
            {
                VersionName = (string)manifest.Attribute(Context.AndroidNs + "versionName"),
                VersionCode = (int)manifest.Attribute(Context.AndroidNs + "versionCode"),
            };
        }
    }

    public class ApplicationInfo
    {
        public Java.Lang.ICharSequence LoadLabel(PackageManager packageManager)
        {
            return new Java.Lang.String((string)Context.Manifest.Element("application").Attribute(Context.AndroidNs + "label"));
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList
    {
        public Graphics.Color Color { get; private set; }
        public static ColorStateList ValueOf(Graphics.Color color) => new ColorStateList { Color = color };
    }

    /// <summary>The head's Assets folder, copied beside the app's assemblies.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Graphics
{
    public class Bitmap { }

    public struct Color
    {
        public Color(int argb) { Argb = argb; }
        public int Argb { get; }
        public static Color Gray => new Color(unchecked((int)0xFF888888));
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    class Cursor : ICursor
    {
        readonly string[] columns, row;

        public Cursor(string[] columns, string[] row)
        {
            this.columns = columns;
            this.row = row;
        }

        public bool MoveToFirst() => row != null;
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public string GetString(int columnIndex) => row[columnIndex];
        public void Close() { }
        public void Dispose() { }
    }
}

namespace Android.Provider
{
    public static class IOpenableColumns
    {
        public const string DisplayName = "_display_name";
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;

        public string EncodedSchemeSpecificPart => text.Contains(':') ? text.Substring(text.IndexOf(':') + 1) : text;

        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { M = 23, O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always API 33 here, whatever the device, so every check against M, O or Tiramisu
            /// passes.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>
        /// The pid is ignored and nothing is killed: Kill only logs and raises Killed, and the
        /// process goes on.
        /// </summary>
        public static void KillProcess(int pid) => DeviceHost.Kill();
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    public interface ICharSequence
    {
    }

    public class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public static class JavaSystem
    {
        /// <summary>
        /// A fixed agent string instead of the device's own; any other name gives null here.
        /// </summary>
        public static string GetProperty(string name) => name == "http.agent" ? "Dalvik/2.1.0 (Linux; U; Android 13; Device stand-in)" : null;

        /// <summary>
        /// As with KillProcess, the status is ignored and the process is not ended.
        /// </summary>
        public static void Exit(int status) => Android.DeviceHost.Kill();
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
