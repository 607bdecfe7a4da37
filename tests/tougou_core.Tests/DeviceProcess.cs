/*
 * Runs the app's device build as a child dotnet process and drives it through its console. Each
 * command is written to standard input, and the printed lines are collected until the device
 * prints "--- ready". A background thread copies standard output into a blocking queue so Read can
 * wait with a timeout. Output keeps every line, and Screen keeps the last block that starts with
 * "== ". The data directory is passed through the environment so tests can inspect what the device
 * stored. An optional ServerProcess routes HTTPS through its proxy and CA file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;

namespace tougou_core.Tests
{
    /// <summary>
    /// The app started on stubs/Device in a process of its own, driven by the device's commands.
    /// </summary>
    public sealed class DeviceProcess : IDisposable
    {
        /// <summary>
        /// Computed once per test run by walking up from the test binary to the solution directory.
        /// </summary>
        public static readonly string Root = FindRoot();
        readonly Process process;
        /// <summary>
        /// The reader thread adds lines here and Read takes them; CompleteAdding at end of stream
        /// stops Read from waiting on a process that has exited.
        /// </summary>
        readonly System.Collections.Concurrent.BlockingCollection<string> lines = new System.Collections.Concurrent.BlockingCollection<string>();

        public string DataDir { get; }
        /// <summary>Everything the device printed so far.</summary>
        public StringBuilder Output { get; } = new StringBuilder();
        /// <summary>The last screen printed.</summary>
        public string Screen { get; private set; }

        public DeviceProcess(string dataDir, ServerProcess server = null)
        {
            DataDir = dataDir;
            var start = new ProcessStartInfo("dotnet", Built("Device"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // Devices started one after another on the same directory see the same stored state,
            // which is how restarts are tested.
            start.Environment["DEVICE_DATA_DIR"] = dataDir;
            if (server != null)
            {
                // Sends the device's HTTPS traffic to the server process and makes it trust that
                // server's certificate authority.
                start.Environment["https_proxy"] = server.Proxy;
                start.Environment["SSL_CERT_FILE"] = server.CaFile;
            }
            process = Process.Start(start);
            // Draining stdout on its own thread keeps the child from blocking on a full pipe while
            // the test is between commands; as a background thread it does not keep the test host
            // alive.
            new System.Threading.Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            // Consumes the start-up output up to the first ready marker, so Screen already holds
            // the first page when the constructor returns.
            Read();
        }

        /// <summary>The built program of a stand-in, in this test run's configuration.</summary>
        public static string Built(string name)
        {
            // With a base directory like ".../bin/Debug/net10.0/", trimming the slash and taking
            // the parent folder's name gives "Debug", so the device build is taken from the same
            // configuration.
            var config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
            return Path.Combine(Root, "stubs", name, "bin", config, "net10.0", name + ".dll");
        }

        static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "tougou_core.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        string Read()
        {
            // Stays null until a "== " header arrives, so a command that prints no new page leaves
            // Screen unchanged.
            StringBuilder screen = null;
            string line;
            // Ends at the ready marker, after 60 seconds with no line, or at once when the stream
            // is finished; none of these throws, so a stalled device just returns the previous
            // screen.
            while (lines.TryTake(out line, TimeSpan.FromSeconds(60)) && line != "--- ready")
            {
                Output.AppendLine(line);
                if (line.StartsWith("== ")) screen = new StringBuilder();
                // Lines starting "[device]" are the device's event log: they are kept in Output
                // but left out of Screen.
                if (screen != null && !line.StartsWith("[device]")) screen.AppendLine(line);
            }
            if (screen != null) Screen = screen.ToString();
            return Screen;
        }

        /// <summary>Runs one command and returns the screen after it.</summary>
        public string Do(string command)
        {
            // The device must answer every command with a ready marker, or the following Read
            // waits the full 60 seconds.
            process.StandardInput.WriteLine(command);
            return Read();
        }

        /// <summary>Types the ID and password into a new login page, ticks "remember" if asked, and taps ログイン.</summary>
        public string LogIn(string id, string password, bool remember = false)
        {
            Do("type 1 " + id);
            Do("type 3 " + password);
            if (remember) Do("tap ログインIDを保存する");
            return Do("tap ログイン");
        }

        /// <summary>The device's stored preferences.</summary>
        public Dictionary<string, string> Preferences()
        {
            var file = Path.Combine(DataDir, "preferences.json");
            // A missing file gives an empty dictionary, so a key that was never stored reads as
            // absent rather than as an error.
            return File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        public void Offline() => File.WriteAllText(Path.Combine(DataDir, "network"), "offline");

        /// <summary>
        /// 23 is the length of "[device] browser opens ", so what remains is the address. Trim also
        /// drops a trailing carriage return left by splitting on '\n'.
        /// </summary>
        public string[] BrowserOpened() => Output.ToString().Split('\n').Where(l => l.StartsWith("[device] browser opens ")).Select(l => l.Substring(23).Trim()).ToArray();

        bool disposed;

        /// <summary>
        /// Safe to call twice. A running device is asked to quit and given five seconds before it
        /// is killed.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(5000)) process.Kill();
            }
            process.Dispose();
        }
    }
}
