/*
 * Renders the shared HybridWebView on Android as a platform WebView and connects page script to
 * the app. When the native control is created, the renderer applies settings, cookies and a
 * user-agent suffix; later property changes are applied as they arrive. A WebClient records the
 * site of each page as it starts loading. When a page of the view's own site finishes, it defines
 * one script function per registered action, each calling the "jsBridge" object. JSBridge forwards
 * those calls to the element only while the current page is of that site. Errors, readiness and
 * URL-loading decisions reach the element through its callbacks, and WebChrome limits file
 * choosing to images.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Java.Interop;
using QuaviVex.HybridWebViewLib;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QuaviVex.HybridWebViewLib.HybridWebView), typeof(WebViewRenderer.Droid.HybridWebViewRenderer))]
namespace WebViewRenderer.Droid
{
    public class HybridWebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        /// <summary>
        /// The site the view was opened on, which its cookies are set for, and the site of the page
        /// being loaded or shown. Only pages of the view's own site reach the app through the bridge.
        /// </summary>
        string site;
        /// <summary>
        /// Volatile because WebClient callbacks write it while JSBridge reads it, and the WebView
        /// runs JavascriptInterface methods on a background thread.
        /// </summary>
        internal volatile string pageSite;
        /// <summary>
        /// Both values hold only the scheme, host and port. A null site, when the view did not open
        /// an absolute URL, cannot match any page, so the bridge then refuses every call.
        /// </summary>
        internal bool IsSitePage => pageSite != null && pageSite == site;

        public HybridWebViewRenderer(Context context) : base(context)
        {
        }

        internal static string SiteOf(string url)
        {
            // Relative, empty or null input fails TryCreate and yields null. Otherwise,
            // GetLeftPart(Authority) keeps the scheme, host and port and drops the path, query and
            // fragment.
            return System.Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : null;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            //method cac thanh phan tinh toan khoi, khoi tao
            base.OnElementChanged(e);
            Control.Settings.SetSupportMultipleWindows(false); //cancel mo nhieu window
            //set dissmis va registry cac function call back
            if (e.OldElement != null)
            {
                // Removing the bridge and the cookie handler before registering the new ones
                // leaves one jsBridge object and one OnDestroyCookie subscription for the current
                // element.
                Control.RemoveJavascriptInterface("jsBridge");
                cancelRegistration(new ElementChangedEventArgs<QuaviVex.HybridWebViewLib.HybridWebView>(e.OldElement as QuaviVex.HybridWebViewLib.HybridWebView, e.NewElement as QuaviVex.HybridWebViewLib.HybridWebView));
            }

            if (e.NewElement != null)
            {
                // Page script sees this object as the global jsBridge; its exported invokeAction
                // is what the functions built in GetWebViewClient call.
                Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                registerForExecutableEventsOnCrossPlatform(new ElementChangedEventArgs<QuaviVex.HybridWebViewLib.HybridWebView>(e.OldElement as QuaviVex.HybridWebViewLib.HybridWebView, e.NewElement as QuaviVex.HybridWebViewLib.HybridWebView));
            }

            (Element as QuaviVex.HybridWebViewLib.HybridWebView)?.OnWebViewCallback("HybridWebView_OnReady", new EventArgs());
        }
        protected override void Dispose(bool disposing)
        {
            // Destroy releases the native WebView's resources, and it runs only on an explicit
            // dispose.
            if (disposing && Control != null)
            {
                Control.Destroy();
            }
            base.Dispose(disposing);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Control != null)
            {
                switch (e.PropertyName)
                {
                    case "Source":
                        UrlWebViewSource s = Element.Source as UrlWebViewSource;
                        if (s != null)
                        {
                            // The base renderer sets IgnoreSourceChanges while it writes Source
                            // itself after a navigation, and reloading then would load the page a
                            // second time.
                            if (IgnoreSourceChanges)
                            {
                                return;
                            }
                            // Loading here with the element's headers and returning before the
                            // base call keeps the base renderer from loading the same source again
                            // without them.
                            Control.LoadUrl(s.Url, (Element as QuaviVex.HybridWebViewLib.HybridWebView).GetHeader());
                            UpdateCanGoBackForward();
                        }
                        return;
                    case "UserAgentString":
                        Control.Settings.UserAgentString = (Element as QuaviVex.HybridWebViewLib.HybridWebView).UserAgentString;
                        break;
                    case "AppCacheEnabled":
                        Control.Settings.SetAppCacheEnabled((Element as QuaviVex.HybridWebViewLib.HybridWebView).AppCacheEnabled);
                        break;
                    case "DomStorageEnabled":
                        Control.Settings.DomStorageEnabled = (Element as QuaviVex.HybridWebViewLib.HybridWebView).DomStorageEnabled;
                        break;
                    case "BuiltInZoomControls":
                        Control.Settings.BuiltInZoomControls = (Element as QuaviVex.HybridWebViewLib.HybridWebView).BuiltInZoomControls;
                        break;
                    case "SupportZoom":
                        Control.Settings.SetSupportZoom((Element as QuaviVex.HybridWebViewLib.HybridWebView).SupportZoom);
                        break;
                    case "HorizontalScrollBarEnabled":
                        Control.HorizontalScrollBarEnabled = (Element as QuaviVex.HybridWebViewLib.HybridWebView).HorizontalScrollBarEnabled;
                        break;
                    case "LongClickable":
                        SetLongClickable(Control, (Element as QuaviVex.HybridWebViewLib.HybridWebView).LongClickable);
                        break;
                    default:
                        break;
                }
            }
            base.OnElementPropertyChanged(sender, e);
        }

        protected override Android.Webkit.WebViewClient GetWebViewClient()
        {
            // Each registered action becomes a global function: an action named save gives
            // "function save(data){jsBridge.invokeAction(data,'save');};", so page script calls
            // save(x) and the element receives x with the name "save".
            List<ItemAction> s = (Element as QuaviVex.HybridWebViewLib.HybridWebView).GetListAction();
            string jsFunction = "";
            s.ForEach(item =>
            {
                jsFunction += "function " + item.Name + "(data)" + "{" + "jsBridge.invokeAction(data" + ",'" + item.Name + "');" + "}; ";
            });

            return new WebClient(this, "javascript: " + jsFunction);
        }
        protected override Android.Webkit.WebView CreateNativeControl()
        {
            // The base renderer calls this once, when the element first needs a control. Site and
            // cookies therefore come from the Source set at that moment, and later Source changes
            // do not update them.
            Android.Webkit.WebView nativeControl = base.CreateNativeControl();
            QuaviVex.HybridWebViewLib.HybridWebView webview = Element as QuaviVex.HybridWebViewLib.HybridWebView;
            site = SiteOf((webview.Source as UrlWebViewSource)?.Url);
            settingCookieDefault();
            nativeControl.Settings.SetAppCacheEnabled(webview.AppCacheEnabled);
            nativeControl.Settings.DomStorageEnabled = webview.DomStorageEnabled;
            nativeControl.Settings.BuiltInZoomControls = webview.BuiltInZoomControls;
            nativeControl.Settings.SetSupportZoom(webview.SupportZoom);
            nativeControl.HorizontalScrollBarEnabled = webview.HorizontalScrollBarEnabled;
            SetLongClickable(nativeControl, webview.LongClickable);
            appendUserAgent(nativeControl, webview.UserAgentString);
            // Writing the combined agent back lets shared code read the full string the WebView
            // actually sends.
            webview.UserAgentString = nativeControl.Settings.UserAgentString;
            return nativeControl;
        }

        protected override FormsWebChromeClient GetFormsWebChromeClient()
        {
            return new WebChrome();
        }

        private void appendUserAgent(Android.Webkit.WebView nativeControl, string UserAgentString)
        {
            // The suffix is appended with no separator, so any space between the default agent and
            // the app's part must be included in the suffix.
            nativeControl.Settings.UserAgentString = nativeControl.Settings.UserAgentString + UserAgentString;
        }

        private void settingCookieDefault()
        {
            List<CookieWebview> s = (Element as HybridWebView).GetCookiesSetting();
            // Cookies are set for the address being opened, so without one there is nothing to do.
            if (s.Count == 0 || !((Element as HybridWebView).Source is UrlWebViewSource source))
            {
                return;
            }
            string url = source.Url;

            CookieManager cookie = CookieManager.Instance;
            cookie.SetAcceptCookie(true);
            s.ForEach(item =>
            {
                // SetAcceptCookie(true) runs first so the manager stores these. Each cookie is
                // written as "name= value", with a space after '=', for the opened address.
                cookie.SetCookie(url, item.Name + "= " + item.Value);
            });
        }

        void cancelRegistration(ElementChangedEventArgs<HybridWebView> e)
        {
            // message cross platform
            e.OldElement.eventDestroyCookie -= OnDestroyCookie;
        }

        void registerForExecutableEventsOnCrossPlatform(ElementChangedEventArgs<HybridWebView> e)
        {
            // Subscribed on the new element and removed from the old one in cancelRegistration, so
            // only the current element can clear cookies through this renderer.
            e.NewElement.eventDestroyCookie += OnDestroyCookie;
        }

        void OnDestroyCookie(System.Action action)
        {
            CookieManager cookie = CookieManager.Instance;
            // RemoveAllCookie clears every site's cookies in the app's WebView cookie store, not
            // only those set here; the callback runs after that call returns.
            cookie.RemoveAllCookie();
            if (action == null)
            {
                return;
            }
            action();
        }
        void SetLongClickable(Android.Webkit.WebView nativeControl, bool enabled)
        {
            if (enabled)
            {
                return;
            }
            // Subscribing any handler makes Xamarin.Android consume the long press, because the
            // event's Handled flag defaults to true. This suppresses selection and the context
            // menu; when enabled is true, the default long-press behaviour is left in place.
            nativeControl.LongClick += (s, ea) => { return; };
        }
    }
    class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// The reference is weak, so the bridge held on the Java side does not keep the renderer
        /// alive; once the renderer is collected, calls do nothing.
        /// </summary>
        readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer hybridRenderer)
        {
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data, string actionName)
        {
            HybridWebViewRenderer hybridRenderer;

            // A call is dropped unless the renderer still exists and the page currently shown is
            // of the view's own site, so scripts of other sites cannot reach app actions.
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer) && hybridRenderer.IsSitePage)
            {
                (hybridRenderer.Element as QuaviVex.HybridWebViewLib.HybridWebView).InvokeAction(data, actionName);
            }
        }
    }

    class WebClient : FormsWebViewClient
    {
        HybridWebViewRenderer hybridWebViewRenderer;
        string javascripts;

        public WebClient(Xamarin.Forms.Platform.Android.WebViewRenderer renderer, string js) : base(renderer)
        {
            hybridWebViewRenderer = renderer as HybridWebViewRenderer;
            javascripts = js;
        }

        public override void OnPageCommitVisible(Android.Webkit.WebView view, string url)
        {
            base.OnPageCommitVisible(view, url);

            (hybridWebViewRenderer.Element as QuaviVex.HybridWebViewLib.HybridWebView).OnWebViewCallback("HybridWebView_OnPageCommitVisible", new EventArgs());
        }
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
        {
            bool overrideUrlLoading = base.ShouldOverrideUrlLoading(view, request);

            if (overrideUrlLoading)
            {
                return overrideUrlLoading;
            }
            // Script and DOM storage are switched on for every navigation the base did not take
            // over, before the element decides on the address.
            view.Settings.JavaScriptEnabled = true;
            view.Settings.DomStorageEnabled = true;

            // support app link
            return actionShouldOverrideUrl(request.Url.Scheme + ":" + request.Url.EncodedSchemeSpecificPart);
        }

        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            bool overrideUrlLoading = base.ShouldOverrideUrlLoading(view, url);

            if (overrideUrlLoading)
            {
                return overrideUrlLoading;
            }

            // Older Android versions call this string overload instead. It skips the settings
            // changes of the request overload and goes straight to the element's handler.
            return actionShouldOverrideUrl(url);
        }
        public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // Updated as loading starts, so after navigating to another site the bridge refuses
            // calls even before that page finishes.
            hybridWebViewRenderer.pageSite = HybridWebViewRenderer.SiteOf(url);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            // The app's functions are defined on the pages of the view's own site only.
            if (hybridWebViewRenderer.IsSitePage)
            {
                // Definitions are injected after every finished load, because each new page starts
                // without them.
                view.EvaluateJavascript(javascripts, null);
            }

            base.OnPageFinished(view, url);
        }

        public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            // Only the page itself failing is an error of the page, not one of its images or scripts.
            if (!request.IsForMainFrame)
            {
                return;
            }
            WebviewRequestError errMain = new WebviewRequestError
            {
                ErrorCode = error.ErrorCode.ToString(),
                Description = error.Description,
                Url = request.Url.Scheme + ":" + request.Url.EncodedSchemeSpecificPart
            };
            (hybridWebViewRenderer.Element as QuaviVex.HybridWebViewLib.HybridWebView).OnWebViewCallback("HybridWebView_OnError", errMain);
        }

        public override void OnReceivedError(Android.Webkit.WebView view, ClientError errorCode, string description, string failingUrl)
        {
            // From API 23 the request overload above reports the failure, so returning here keeps
            // a single failure from raising two HybridWebView_OnError callbacks.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                return; // neu la phien ban android tu 6 tro len thi dung method phia tren
            }

            WebviewRequestError err = new WebviewRequestError
            {
                ErrorCode = errorCode.ToString(),
                Description = description,
                Url = failingUrl
            };

            base.OnReceivedError(view, errorCode, description, failingUrl);
            (hybridWebViewRenderer.Element as QuaviVex.HybridWebViewLib.HybridWebView).OnWebViewCallback("HybridWebView_OnError", err);
        }
        bool actionShouldOverrideUrl(string url)
        {
            // Without a handler from the element, the WebView loads the address itself. Otherwise
            // the handler's result decides, with true meaning the app has taken over the URL; new
            // System.Uri throws on a string it cannot parse.
            if ((hybridWebViewRenderer.Element as QuaviVex.HybridWebViewLib.HybridWebView).GetMethodLoading() == null)
            {
                return false;
            }
            return (hybridWebViewRenderer.Element as QuaviVex.HybridWebViewLib.HybridWebView).GetMethodLoading()(new System.Uri(url));
        }

        public override void OnReceivedHttpError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            // Only HTTP errors of the main document, such as a 404 for the page itself, reach the
            // element; failed images or scripts are ignored.
            if (!request.IsForMainFrame)
            {
                return;
            }
            WebviewRequestError err = new WebviewRequestError
            {
                ErrorCode = errorResponse.StatusCode.ToString(),
                Description = errorResponse.ReasonPhrase,
                Url = request.Url.Scheme + ":" + request.Url.EncodedSchemeSpecificPart
            };
            (hybridWebViewRenderer.Element as QuaviVex.HybridWebViewLib.HybridWebView).OnWebViewCallback("HybridWebView_OnError", err);
        }
    }

    class WebChrome : FormsWebChromeClient
    {
        public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, WebChromeClient.FileChooserParams fileChooserParams)
        {
            // The intent comes from the page's file input, and SetType then replaces its MIME type
            // so the chooser offers images.
            var intent = fileChooserParams.CreateIntent();
            intent.SetType("image/*");
            // The base ChooseFile starts the picker and hands the picked result to
            // filePathCallback.
            return base.ChooseFile(filePathCallback, intent, fileChooserParams.Title);
        }
    }

}
