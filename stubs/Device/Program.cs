// Stand-in for an Android device running the app (see README): it launches the app's launcher
// activity on the Android stand-in, prints the screen after each change, and takes commands.
// The device data folder comes from DEVICE_DATA_DIR (default: device-data in the working folder).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Android;
using Android.Content;
using Firebase.Messaging;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

static class Program
{
    const string Help = "commands: tap N | type N TEXT | back | sleep [MINUTES] | resume | offline | online | token TEXT | push JSON | open URL|N | js SCRIPT | upload | pick PATH | cancel | quit";
    static int httpInFlight;
    static List<Screen.Target> targets = new List<Screen.Target>();
    static string lastScreen;

    static int Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        if (WithClock(args, out var exitCode)) return exitCode;
        WatchHttp();
        var killed = false;
        DeviceHost.Logged += line => Console.WriteLine("[device] " + line);
        DeviceHost.Killed += () => killed = true;
        Console.WriteLine("device data: " + DeviceHost.DataDir);
        // The device keeps its network state from one start to the next.
        var network = System.IO.Path.Combine(DeviceHost.DataDir, "network");
        if (System.IO.File.Exists(network) && System.IO.File.ReadAllText(network).Trim() == "offline") Connectivity.SetNetworkAccess(NetworkAccess.None);
        var activity = DeviceHost.Launch(typeof(tougou_core.Droid.MainActivity).Assembly);
        Print();
        Console.WriteLine(Help);
        string command;
        while (!killed && (command = Console.ReadLine()) != null)
        {
            command = command.Trim();
            if (command == "quit") break;
            if (command == "") continue;
            try
            {
                Run(activity, command);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
            Print();
        }
        return 0;
    }

    static string ClockFile => System.IO.Path.Combine(DeviceHost.DataDir, "clock");

    /// <summary>
    /// The device's clock, which sleep MINUTES moves forward: the device runs itself again under
    /// libfaketime reading the clock file (nothing changes when libfaketime is not installed).
    /// Its thread-safe variant: with the plain one, a timed wait of a thread that reads the clock
    /// while it moves can wait for the whole move.
    /// </summary>
    static bool WithClock(string[] args, out int exitCode)
    {
        exitCode = 0;
        var library = new[] { "/usr/lib/x86_64-linux-gnu", "/usr/lib/aarch64-linux-gnu" }
            .Select(dir => System.IO.Path.Combine(dir, "faketime/libfaketimeMT.so.1")).FirstOrDefault(System.IO.File.Exists);
        if (library == null || (Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("faketime")) return false;
        if (!System.IO.File.Exists(ClockFile)) System.IO.File.WriteAllText(ClockFile, "+0");
        var self = Environment.GetCommandLineArgs();
        var start = new ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = false };
        foreach (var arg in System.IO.Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? self : self.Skip(1)) start.ArgumentList.Add(arg);
        start.Environment["LD_PRELOAD"] = library;
        start.Environment["FAKETIME_TIMESTAMP_FILE"] = ClockFile;
        start.Environment["FAKETIME_NO_CACHE"] = "1";
        start.Environment["FAKETIME_FORCE_MONOTONIC_FIX"] = "1";
        start.Environment["DEVICE_DATA_DIR"] = DeviceHost.DataDir;
        using (var device = Process.Start(start))
        {
            device.WaitForExit();
            exitCode = device.ExitCode;
        }
        return true;
    }

    /// <summary>Counts the HTTP requests in flight, so the screen is read once they are answered.</summary>
    static void WatchHttp()
    {
        DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name != "HttpHandlerDiagnosticListener") return;
            listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref httpInFlight);
                if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref httpInFlight);
            }), name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }));
    }

    class Observer<T> : IObserver<T>
    {
        readonly Action<T> next;
        public Observer(Action<T> next) { this.next = next; }
        public void OnNext(T value) => next(value);
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>Waits until the main thread is idle, no request is in flight and the screen holds still.</summary>
    static string Settle()
    {
        string screen = null;
        var still = 0;
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (DateTime.UtcNow < deadline && still < 4)
        {
            Thread.Sleep(50);
            var now = DeviceHost.MainLooper.Invoke(() =>
            {
                var found = new List<Screen.Target>();
                var text = Screen.Read(found);
                targets = found;
                return text;
            });
            still = now == screen && DeviceHost.MainLooper.IsIdle && Volatile.Read(ref httpInFlight) == 0 ? still + 1 : 0;
            screen = now;
        }
        return screen;
    }

    static void Print()
    {
        var screen = Settle();
        lock (DeviceHost.Notifications)
        {
            for (var i = 0; i < DeviceHost.Notifications.Count; i++)
            {
                screen += "notification " + (i + 1) + ": " + DeviceHost.Notifications[i].Title + " / " + DeviceHost.Notifications[i].Text + "\n";
            }
        }
        Console.Write(screen == lastScreen ? "(screen unchanged)\n" : screen);
        lastScreen = screen;
        Console.WriteLine("--- ready");
    }

    static void Run(Android.App.Activity activity, string command)
    {
        var space = command.IndexOf(' ');
        var verb = space < 0 ? command : command.Substring(0, space);
        var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
        var looper = DeviceHost.MainLooper;
        switch (verb)
        {
            case "tap":
                var target = Find(rest);
                looper.Post(target.Tap ?? (() => target.Entry.Focus()));
                break;
            case "type":
                var at = rest.IndexOf(' ');
                var entry = Find(at < 0 ? rest : rest.Substring(0, at)).Entry ?? throw new ArgumentException("not an entry");
                if (!entry.IsEnabled) throw new InvalidOperationException("the entry is disabled");
                looper.Post(() => entry.Text = at < 0 ? "" : rest.Substring(at + 1));
                break;
            case "back":
                looper.Post(((FormsAppCompatActivity)activity).OnBackPressed);
                break;
            case "sleep":
                // The clock moves only once the app has paused, so the pause is timed before the move.
                looper.Send(_ => activity.PerformPause(), null);
                if (int.TryParse(rest, out var minutes))
                {
                    var clock = System.IO.File.Exists(ClockFile) ? System.IO.File.ReadAllText(ClockFile).Trim().TrimStart('+').TrimEnd('m') : "0";
                    System.IO.File.WriteAllText(ClockFile, "+" + (int.Parse(clock) + minutes) + "m");
                    Console.WriteLine("[device] the device slept " + minutes + " minutes");
                }
                break;
            case "resume":
                looper.Post(activity.PerformResume);
                break;
            case "offline":
            case "online":
                System.IO.File.WriteAllText(System.IO.Path.Combine(DeviceHost.DataDir, "network"), verb);
                looper.Post(() => Connectivity.SetNetworkAccess(verb == "online" ? NetworkAccess.Internet : NetworkAccess.None));
                break;
            case "token":
                looper.Post(() =>
                {
                    Service().OnNewToken(rest);
                    CrossFirebasePushNotification.Instance.RaiseTokenRefresh(rest);
                });
                break;
            case "push":
                var data = JsonSerializer.Deserialize<Dictionary<string, string>>(rest);
                looper.Post(() =>
                {
                    Service().OnMessageReceived(new RemoteMessage(data));
                    CrossFirebasePushNotification.Instance.RaiseNotificationReceived(data.ToDictionary(d => d.Key, d => (object)d.Value));
                });
                break;
            case "open":
                Intent intent;
                if (int.TryParse(rest, out var number))
                {
                    lock (DeviceHost.Notifications)
                    {
                        var shown = DeviceHost.Notifications[number - 1];
                        DeviceHost.Notifications.Remove(shown);
                        intent = shown.ContentIntent;
                    }
                }
                else
                {
                    intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(rest));
                }
                DeviceHost.Deliver(intent);
                break;
            case "js":
                var page = WebPage();
                looper.Post(() => page.EvaluateJavascript(rest, null));
                break;
            case "upload":
                var form = WebPage();
                looper.Post(form.TapFileInput);
                break;
            case "pick":
                DeviceHost.AnswerChooser(rest);
                break;
            case "cancel":
                DeviceHost.AnswerChooser(null);
                break;
            default:
                Console.WriteLine(Help);
                break;
        }
    }

    static Screen.Target Find(string which)
    {
        if (int.TryParse(which, out var n) && n >= 1 && n <= targets.Count) return targets[n - 1];
        // A text names the element that ends with it, else the first that holds it.
        return targets.FirstOrDefault(t => t.Text == which || (t.Text ?? "").EndsWith(" " + which))
            ?? targets.FirstOrDefault(t => (t.Text ?? "").Contains(which)) ?? throw new ArgumentException("no element " + which);
    }

    /// <summary>The native web view of the page shown.</summary>
    static Android.Webkit.WebView WebPage()
    {
        var web = Find<Xamarin.Forms.WebView>(FormsAppCompatActivity.TopPage) ?? throw new InvalidOperationException("no web page is shown");
        return ((Xamarin.Forms.Platform.Android.WebViewRenderer)Renderers.Of(web)).Control;
    }

    static T Find<T>(Element root) where T : Element
    {
        if (root is T found) return found;
        return ((IElementController)root).LogicalChildren.Select(Find<T>).FirstOrDefault(f => f != null);
    }

    /// <summary>The app's messaging service, as Android starts it for a message or a token.</summary>
    static FirebaseMessagingService Service()
    {
        // Android keeps one running service instance and calls its OnCreate before it delivers a
        // message or a token. Here a new instance is made for each command and only its
        // constructor runs, so any setup the app does in OnCreate does not happen.
        var type = typeof(tougou_core.Droid.MainActivity).Assembly.GetTypes().First(t => typeof(FirebaseMessagingService).IsAssignableFrom(t));
        return (FirebaseMessagingService)Activator.CreateInstance(type);
    }
}
