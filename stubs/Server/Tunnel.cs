// Stand-in for the app's backend servers (see README): how they are reached. A CA made at start
// issues a certificate for each host name asked for over TLS, and a CONNECT proxy pipes every
// tunnel to the HTTPS port, so https_proxy and SSL_CERT_FILE point the app's hosts here.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// MakeCa must run before the first TLS handshake, because CertificateFor signs with the ca it
/// sets. Certificates are cached by host name, and a missing name is treated as localhost. Pipe
/// reads the request head up to about 8 KB and answers anything but CONNECT with 405. It sends
/// every tunnel to httpsPort, whatever host the tunnel names.
/// </summary>
static class Tunnel
{
    static X509Certificate2 ca;
    static readonly ConcurrentDictionary<string, X509Certificate2> issued = new ConcurrentDictionary<string, X509Certificate2>();

    public static void MakeCa(string pemFile)
    {
        var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=Backend stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        File.WriteAllText(pemFile, ca.ExportCertificatePem() + "\n");
    }

    public static X509Certificate2 CertificateFor(string host)
    {
        return issued.GetOrAdd(host ?? "localhost", name =>
        {
            var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName(name);
            request.CertificateExtensions.Add(san.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var serial = new byte[12];
            RandomNumberGenerator.Fill(serial);
            using var cert = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial);
            return X509CertificateLoader.LoadPkcs12(cert.CopyWithPrivateKey(key).Export(X509ContentType.Pfx), null);
        });
    }

    /// <summary>Answers CONNECT requests on a free loopback port and pipes them to httpsPort.</summary>
    public static int StartProxy(int httpsPort)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Pipe(client, httpsPort));
            }
        });
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static async Task Pipe(TcpClient client, int httpsPort)
    {
        using (client)
        {
            var stream = client.GetStream();
            var head = new StringBuilder();
            var one = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(one, 0, 1) == 0 || head.Length > 8192) return;
                head.Append((char)one[0]);
            }
            if (!head.ToString().StartsWith("CONNECT ", StringComparison.OrdinalIgnoreCase))
            {
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\n\r\n"));
                return;
            }
            using var upstream = new TcpClient();
            await upstream.ConnectAsync(IPAddress.Loopback, httpsPort);
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            var up = upstream.GetStream();
            await Task.WhenAny(stream.CopyToAsync(up), up.CopyToAsync(stream));
        }
    }
}
