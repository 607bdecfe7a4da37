// Stand-in for the app's backend servers (see README): one program answering every host the app
// calls, by host and path, from data.json. Usage: Server STATE_DIR [DATA_FILE]; it writes
// STATE_DIR/ca.pem and, once listening, STATE_DIR/proxy_port.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var state = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "backend-stand-in");
Directory.CreateDirectory(state);
Tunnel.MakeCa(Path.Combine(state, "ca.pem"));
var backend = new Backend(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json"));

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0,
    o => o.UseHttps(h => h.ServerCertificateSelector = (c, host) => Tunnel.CertificateFor(host))));
var app = builder.Build();
app.Run(backend.Handle);
app.Start();
var httpsPort = new Uri(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First()).Port;
var proxyPort = Tunnel.StartProxy(httpsPort);
File.WriteAllText(Path.Combine(state, "proxy_port"), proxyPort.ToString());
Console.WriteLine("backend stand-in: proxy 127.0.0.1:" + proxyPort);
app.WaitForShutdown();
