// Stand-in for an Android device (see README): the main looper, the device's own apps (browser,
// notification shade, file chooser), its network and the launch of the app's launcher activity.
// stubs/Device and the tests drive the app through this class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android
{
    /// <summary>The UI thread: runs posted actions in order, with a SynchronizationContext of its own.</summary>
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int busy;

        public Thread Thread { get; }

        public Looper()
        {
            Thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        DeviceHost.Log("uncaught exception on the main thread: " + e);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref busy);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public bool IsIdle => Volatile.Read(ref busy) == 0;

        public void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        /// <summary>Runs func on the main thread and returns its value.</summary>
        public T Invoke<T>(Func<T> func)
        {
            T value = default;
            Send(_ => value = func(), null);
            return value;
        }
    }

    /// <summary>A notification in the device's shade.</summary>
    public class ShownNotification
    {
        public int Id;
        public string Title;
        public string Text;
        public Intent ContentIntent;
    }

    public static class DeviceHost
    {
        public static Looper MainLooper { get; private set; } = new Looper();
        public static Activity CurrentActivity { get; internal set; }
        public static List<ShownNotification> Notifications { get; } = new List<ShownNotification>();
        /// <summary>A chooser waiting for the user: the activity and its request code.</summary>
        public static (Activity activity, int requestCode)? PendingChooser { get; internal set; }
        public static event Action<string> Logged;
        /// <summary>Raised when the app's process ends.</summary>
        public static event Action Killed;

        static DeviceHost()
        {
            // The device's browser shows each address it is handed.
            Xamarin.Essentials.Launcher.Opened += url => Log("browser opens " + url);
            HttpClient.DefaultProxy = new Network(HttpClient.DefaultProxy);
        }

        /// <summary>
        /// The device's network: while Connectivity has no internet, every request of the app and
        /// its web view goes to a port that refuses it, so it fails as a connection failure.
        /// </summary>
        class Network : IWebProxy
        {
            readonly IWebProxy configured;
            readonly Socket closed = new Socket(SocketType.Stream, ProtocolType.Tcp);
            readonly Uri refused;

            public Network(IWebProxy configured)
            {
                this.configured = configured;
                // Bound and never listening, so connections to it are refused.
                closed.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                refused = new Uri("http://" + closed.LocalEndPoint);
            }

            static bool Online => Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination) => Online ? configured.GetProxy(destination) : refused;

            public bool IsBypassed(Uri host) => Online && configured.IsBypassed(host);
        }

        public static string DataDir => Xamarin.Essentials.FileSystem.AppDataDirectory;

        /// <summary>The device's shared storage, where the chooser picks files.</summary>
        public static string StorageDir => Directory.CreateDirectory(Path.Combine(DataDir, "storage")).FullName;

        public static void Log(string text) => Logged?.Invoke(text);

        internal static void Kill()
        {
            Log("the app's process ends");
            Killed?.Invoke();
        }

        /// <summary>
        /// Starts the launcher activity of the app as Android does: the activity marked
        /// MainLauncher, created with the launcher intent, then started and resumed.
        /// </summary>
        public static Activity Launch(Assembly app)
        {
            var type = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            // The app's home and documents folder are in the device data folder.
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            return MainLooper.Invoke(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = new Intent(Intent.ActionMain);
                CurrentActivity = activity;
                activity.PerformCreate();
                activity.PerformStart();
                activity.PerformResume();
                return activity;
            });
        }

        /// <summary>Hands an intent to the running activity (a link or a notification opened).</summary>
        public static void Deliver(Intent intent)
        {
            MainLooper.Post(() => CurrentActivity.PerformNewIntent(intent));
        }

        /// <summary>Answers the pending chooser with a file of the storage, or cancels it with null.</summary>
        public static void AnswerChooser(string relativePath)
        {
            var pending = PendingChooser ?? throw new InvalidOperationException("no chooser is open");
            PendingChooser = null;
            Intent data = null;
            if (relativePath != null)
            {
                data = new Intent();
                data.Data = Android.Net.Uri.Parse("content://storage/" + relativePath.TrimStart('/'));
            }
            MainLooper.Post(() => pending.activity.PerformActivityResult(pending.requestCode, relativePath == null ? Result.Canceled : Result.Ok, data));
        }

        internal static void OpenInBrowser(string url) => Xamarin.Essentials.Launcher.OpenAsync(url);

        internal static void Show(ShownNotification notification)
        {
            lock (Notifications)
            {
                Notifications.RemoveAll(n => n.Id == notification.Id);
                Notifications.Add(notification);
            }
            Log("notification: " + notification.Title + " / " + notification.Text);
        }
    }
}
