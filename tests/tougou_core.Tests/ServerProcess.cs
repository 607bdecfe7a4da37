/*
 * Runs the built Server stub as a separate dotnet process for one test. It serves a copy of the
 * stub's data.json that the caller's change action has edited, written into a private temp folder.
 * The constructor waits for the server to write a proxy_port file into that folder and builds
 * Proxy from it. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;

namespace tougou_core.Tests
{
    /// <summary>A backend stand-in of its own, serving a changed copy of data.json.</summary>
    public sealed class ServerProcess : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// A new folder for each instance, so the data copy and port file of one server never meet
        /// another's; CaFile also points into it.
        /// </summary>
        readonly string state = Path.Combine(Path.GetTempPath(), "tougou-tests", Guid.NewGuid().ToString("N"));

        public string Proxy { get; }
        public string CaFile => Path.Combine(state, "ca.pem");

        public ServerProcess(Action<JsonNode> change)
        {
            Directory.CreateDirectory(state);
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(DeviceProcess.Root, "stubs/Server/data.json")));
            // The action edits the parsed tree in place before it is written out, for example
            // setting app.minimumVersion to "2.0.0".
            change(data);
            var file = Path.Combine(state, "data.json");
            File.WriteAllText(file, data.ToJsonString());
            process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { DeviceProcess.Built("Server"), state, file }, RedirectStandardOutput = true });
            var port = Path.Combine(state, "proxy_port");
            // Polls up to 300 times, 100 ms apart, about 30 seconds; if the file never appears,
            // the read below throws.
            for (var i = 0; i < 300 && !File.Exists(port); i++) Thread.Sleep(100);
            Proxy = "http://127.0.0.1:" + File.ReadAllText(port);
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
