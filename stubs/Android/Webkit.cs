// Stand-in for Android's WebView (Android.Webkit): a plain browser with no rendering. It makes real
// GET requests with the given headers and the cookies of CookieManager, keeps the history and calls
// the client's callbacks; of JavaScript it knows only the forms the app itself sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8 }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    /// <summary>A request of the page itself: this browser loads no images or scripts.</summary>
    class WebResourceRequest : IWebResourceRequest
    {
        public Net.Uri Url { get; set; }
        public bool IsForMainFrame => true;
    }

    public class WebResourceError
    {
        public ClientError ErrorCode { get; internal set; }
        public string Description { get; internal set; }
    }

    public class WebResourceResponse
    {
        public int StatusCode { get; internal set; }
        public string ReasonPhrase { get; internal set; }
    }

    public class WebSettings
    {
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 13; Device stand-in) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/120.0 Mobile Safari/537.36";
        public bool DomStorageEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool AppCacheEnabled { get; private set; }
        public bool SupportZoom { get; private set; }
        public bool SupportMultipleWindows { get; private set; }
        public void SetAppCacheEnabled(bool enabled) => AppCacheEnabled = enabled;
        public void SetSupportZoom(bool enabled) => SupportZoom = enabled;
        public void SetSupportMultipleWindows(bool enabled) => SupportMultipleWindows = enabled;
    }

    public class WebViewClient
    {
        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon) { }
        public virtual void OnPageCommitVisible(WebView view, string url) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
    }

    public class WebChromeClient
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public class FileChooserParams
        {
            public string Title { get; set; }
            public Content.Intent CreateIntent() => new Content.Intent(Content.Intent.ActionGetContent);
        }
    }

    /// <summary>Cookies by host, as "name=value" pairs.</summary>
    public class CookieManager
    {
        readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();

        public static CookieManager Instance { get; } = new CookieManager();

        public bool AcceptCookie { get; private set; } = true;

        public void SetAcceptCookie(bool accept) => AcceptCookie = accept;

        /// <summary>Keeps "name=value" (attributes after ';' are ignored) for the host of url.</summary>
        public void SetCookie(string url, string value)
        {
            var pair = value.Split(';')[0];
            var at = pair.IndexOf('=');
            if (at <= 0) return;
            lock (cookies)
            {
                var host = new Uri(url).Host;
                if (!cookies.TryGetValue(host, out var jar)) cookies[host] = jar = new Dictionary<string, string>();
                jar[pair.Substring(0, at).Trim()] = pair.Substring(at + 1).Trim();
            }
        }

        public string GetCookie(string url)
        {
            lock (cookies)
            {
                // Cookies match only on the exact host, ignoring domain, path, expiry and secure
                // attributes; the real CookieManager applies these, so a cookie set for a parent
                // domain reaches its subdomains there but not here.
                return cookies.TryGetValue(new Uri(url).Host, out var jar) && jar.Count > 0 ? string.Join("; ", jar.Select(c => c.Key + "=" + c.Value)) : null;
            }
        }

        public void RemoveAllCookie()
        {
            lock (cookies) cookies.Clear();
        }
    }

    public class WebView
    {
        /// <summary>
        /// Redirects are followed inside HttpClient, so the client gets no ShouldOverrideUrlLoading
        /// for them, Url stays the requested address rather than the final one, and Set-Cookie
        /// headers of the intermediate responses are lost.
        /// </summary>
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true });
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        readonly HashSet<string> bridgeFunctions = new HashSet<string>();
        readonly List<string> history = new List<string>();
        WebViewClient client = new WebViewClient();
        WebChromeClient chrome = new WebChromeClient();

        public WebView(Content.Context context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public bool HorizontalScrollBarEnabled { get; set; }
        public event EventHandler LongClick;
        public string Url { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public int LastStatus { get; private set; }
        public bool CanGoBack => history.Count > 1;
        /// <summary>Every script the page was asked to run, in order.</summary>
        public List<string> Scripts { get; } = new List<string>();

        public void SetWebViewClient(WebViewClient webViewClient) => client = webViewClient;
        public void SetWebChromeClient(WebChromeClient webChromeClient) => chrome = webChromeClient;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => interfaces[name] = obj;
        public void RemoveJavascriptInterface(string name) => interfaces.Remove(name);
        public void Destroy() { }

        public void LoadUrl(string url) => LoadUrl(url, null);

        /// <summary>GETs url with the headers and this host's cookies, then calls the client back on the main thread.</summary>
        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            Load(url, additionalHttpHeaders, true);
        }

        void Load(string url, IDictionary<string, string> headers, bool addToHistory)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value ?? "");
            }
            var cookie = CookieManager.Instance.GetCookie(url);
            if (cookie != null)
            {
                request.Headers.TryAddWithoutValidation("Cookie", cookie);
            }
            var webRequest = new WebResourceRequest { Url = Net.Uri.Parse(url) };
            DeviceHost.MainLooper.Post(() => client.OnPageStarted(this, url, null));
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await http.SendAsync(request))
                    {
                        foreach (var set in response.Headers.TryGetValues("Set-Cookie", out var values) ? values : new string[0])
                        {
                            CookieManager.Instance.SetCookie(url, set);
                        }
                        var body = await response.Content.ReadAsStringAsync();
                        DeviceHost.MainLooper.Post(() =>
                        {
                            Url = url;
                            LastStatus = (int)response.StatusCode;
                            Title = Regex.Match(body, "<title>(.*?)</title>", RegexOptions.Singleline).Groups[1].Value;
                            Text = Regex.Replace(Regex.Replace(body, "<title>.*?</title>", "", RegexOptions.Singleline), "<[^>]*>", " ").Trim();
                            if (addToHistory) history.Add(url);
                            bridgeFunctions.Clear();
                            if (!response.IsSuccessStatusCode)
                            {
                                client.OnReceivedHttpError(this, webRequest, new WebResourceResponse { StatusCode = (int)response.StatusCode, ReasonPhrase = response.ReasonPhrase });
                            }
                            client.OnPageCommitVisible(this, url);
                            client.OnPageFinished(this, url);
                            DeviceHost.Log("page " + LastStatus + " " + url);
                        });
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                {
                    DeviceHost.MainLooper.Post(() =>
                    {
                        DeviceHost.Log("page error " + url + ": " + e.Message);
                        // Every failure is reported as Connect, including timeouts and failed host
                        // lookups, and both overloads are called; Android distinguishes these
                        // codes and calls only the newer overload, whose base implementation
                        // forwards main-frame errors to the older one.
                        client.OnReceivedError(this, webRequest, new WebResourceError { ErrorCode = ClientError.Connect, Description = e.Message });
                        client.OnReceivedError(this, ClientError.Connect, e.Message, url);
                    });
                }
            });
        }

        /// <summary>The page's file input is tapped: the chrome client is asked to choose a file for it.</summary>
        public void TapFileInput()
        {
            chrome.OnShowFileChooser(this, new FileInput(), new WebChromeClient.FileChooserParams());
        }

        /// <summary>The page's file input, which logs the file it gets.</summary>
        class FileInput : Java.Lang.Object, IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object value) => DeviceHost.Log(value == null ? "page got no file" : "page got file " + value);
        }

        public void GoBack()
        {
            if (CanGoBack)
            {
                history.RemoveAt(history.Count - 1);
                // The previous page is fetched again from the network; the real WebView restores
                // it from its back-forward list.
                Load(history[history.Count - 1], null, false);
            }
        }

        /// <summary>
        /// Runs the scripts the app sends: reading or writing document.cookie, reading or setting
        /// window.location.href, window.history.back(), defining the bridge functions, and calling
        /// one of them (the page calling the app). The callback gets the value as JSON.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Scripts.Add(script);
            object value = null;
            var text = script.Trim();
            if (text.StartsWith("javascript:")) text = text.Substring("javascript:".Length).Trim();
            Match m;
            if (text.TrimEnd(';') == "document.cookie")
            {
                value = Url == null ? "" : CookieManager.Instance.GetCookie(Url) ?? "";
            }
            else if ((m = Regex.Match(text, @"^document\.cookie\s*=\s*'((?:[^'\\]|\\.)*)';?$")).Success)
            {
                value = Regex.Unescape(m.Groups[1].Value);
                if (Url != null) CookieManager.Instance.SetCookie(Url, (string)value);
            }
            else if (text.TrimEnd(';') == "window.location.href")
            {
                value = Url;
            }
            else if ((m = Regex.Match(text, @"^window\.location\.href\s*=\s*'([^']*)';?$")).Success)
            {
                var target = m.Groups[1].Value;
                if (!client.ShouldOverrideUrlLoading(this, new WebResourceRequest { Url = Net.Uri.Parse(target) }))
                {
                    LoadUrl(target);
                }
            }
            else if (text.TrimEnd(';') == "window.history.back()")
            {
                GoBack();
            }
            else if (text.StartsWith("function "))
            {
                foreach (Match f in Regex.Matches(text, @"function (\w+)\(data\)\{jsBridge\.invokeAction\(data,'\w+'\);\}"))
                {
                    bridgeFunctions.Add(f.Groups[1].Value);
                }
            }
            else if ((m = Regex.Match(text, @"^(\w+)\((?:'((?:[^'\\]|\\.)*)')?\);?$")).Success && bridgeFunctions.Contains(m.Groups[1].Value))
            {
                // The bridge method runs synchronously on the caller's thread; Android calls
                // JavascriptInterface methods on a background thread of the WebView.
                var bridge = interfaces["jsBridge"];
                var invoke = bridge.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .First(x => x.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == "invokeAction");
                invoke.Invoke(bridge, new object[] { m.Groups[2].Success ? Regex.Unescape(m.Groups[2].Value) : "undefined", m.Groups[1].Value });
            }
            else
            {
                DeviceHost.Log("page ran script " + text);
            }
            var json = value == null ? "null" : JsonSerializer.Serialize(value, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            if (resultCallback != null)
            {
                DeviceHost.MainLooper.Post(() => resultCallback.OnReceiveValue(new Java.Lang.String(json)));
            }
        }
    }
}
