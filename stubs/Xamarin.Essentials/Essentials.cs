// Stand-in for Xamarin.Essentials (whose members throw outside a device): only the members the
// app calls, working on this machine. The device program (stubs/Device) drives the network state
// and shows what Launcher opens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>The device's data folder: DEVICE_DATA_DIR, else device-data under the working folder.</summary>
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DEVICE_DATA_DIR");
                dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "device-data" : dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    /// <summary>Key and value pairs kept in preferences.json in the data folder.</summary>
    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        static void Change(Action<Dictionary<string, string>> change)
        {
            lock (gate)
            {
                var all = Read();
                change(all);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
            {
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value) => Change(all => all[key] = value);

        public static void Remove(string key) => Change(all => all.Remove(key));

        public static void Clear() => Change(all => all.Clear());
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Called by the device when its network goes up or down.</summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (NetworkAccess == access)
            {
                return;
            }
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }

    public static class DeviceInfo
    {
        public static Version Version { get; } = new Version(13, 0);
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2340, 3);
    }

    public static class Launcher
    {
        /// <summary>Raised with each address handed to the device's browser.</summary>
        public static event Action<string> Opened;

        public static Task OpenAsync(string uri)
        {
            Opened?.Invoke(uri);
            return Task.CompletedTask;
        }
    }
}
