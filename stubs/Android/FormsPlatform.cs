// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init sets
// Device.PlatformServices and registers the app's renderers and dependencies; the activity runs
// the app's lifecycle; a page shown gets renderers for its elements, and its Appearing and
// Disappearing are posted to the main looper. Nothing is drawn.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void SetFlags(params string[] flags) { }

        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            IsInitialized = true;
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Animations end at once, as on a device with animations turned off.</summary>
    class NoAnimationTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != DeviceHost.MainLooper.Thread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light; the real platform reads the theme from the device configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => DeviceHost.MainLooper.Post(action);
        public Ticker CreateTicker() => new NoAnimationTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// A fixed 100 by 20 whatever the view and constraints; the real platform measures the
        /// native view within the given width and height.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws, so isolated storage is unavailable here, while the real platform returns a store
        /// for the app.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri.ToString());
        public void QuitApplication() => DeviceHost.Log("quit");

        /// <summary>
        /// Fixed sizes that ignore targetElementType and useOldSizes; the real platform scales
        /// named sizes with the device's font settings.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        /// <summary>
        /// A thread-pool timer fires every interval and posts the callback to the main looper, so
        /// ticks keep coming while a slow callback runs, and one more may arrive after it returns
        /// false; the real platform schedules the next tick only after the callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => DeviceHost.MainLooper.Post(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>Shows the app's pages: each page shown gets its renderers and its Appearing.</summary>
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        Page shown;
        bool started;

        protected override void OnCreate(Bundle savedInstanceState) { }

        public void LoadApplication(Application app)
        {
            application = app;
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) DeviceHost.MainLooper.Post(ShowTop);
            };
            app.ModalPushed += (s, e) => DeviceHost.MainLooper.Post(ShowTop);
            app.ModalPopped += (s, e) => DeviceHost.MainLooper.Post(ShowTop);
        }

        /// <summary>The page on top: the last modal page, else the main page.</summary>
        public static Page TopPage
        {
            get
            {
                var main = Application.Current?.MainPage;
                return main?.Navigation.ModalStack.LastOrDefault() ?? main;
            }
        }

        void ShowTop()
        {
            var top = TopPage;
            if (top == shown) return;
            var previous = shown;
            shown = top;
            DeviceHost.Log("shows " + top?.GetType().Name);
            if (top != null) Renderers.CreateFor(top, this);
            DeviceHost.MainLooper.Post(() =>
            {
                previous?.SendDisappearing();
                top?.SendAppearing();
            });
        }

        protected override void OnStart()
        {
            if (!started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnResume()
        {
            if (shown != null) application.SendResume();
            ShowTop();
        }

        protected override void OnPause()
        {
            application.SendSleep();
        }

        /// <summary>Callbacks waiting for the result of an activity the platform started, by request code.</summary>
        internal static readonly System.Collections.Generic.Dictionary<int, Action<Result, Intent>> ResultCallbacks = new System.Collections.Generic.Dictionary<int, Action<Result, Intent>>();

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (ResultCallbacks.Remove(requestCode, out var callback)) callback(resultCode, data);
        }

        /// <summary>The hardware back key: the top page decides.</summary>
        public void OnBackPressed()
        {
            // The result of SendBackButtonPressed is ignored, so the activity is never closed; the
            // real activity falls back to the default back behaviour when the page does not handle
            // the key.
            TopPage?.SendBackButtonPressed();
        }
    }

    /// <summary>Creates the registered renderer of each element of a page once.</summary>
    public static class Renderers
    {
        static readonly ConditionalWeakTable<Element, object> made = new ConditionalWeakTable<Element, object>();

        /// <summary>The renderer made for an element, or null.</summary>
        public static object Of(Element element) => made.TryGetValue(element, out var renderer) ? renderer : null;

        public static void CreateFor(Element root, Context context)
        {
            foreach (var element in new[] { root }.Concat(((IElementController)root).Descendants()))
            {
                var type = Registrar.Registered.GetHandlerTypeForObject(element);
                if (type == null || made.TryGetValue(element, out _)) continue;
                var renderer = (IRendererStandIn)Activator.CreateInstance(type, context);
                made.Add(element, renderer);
                renderer.SetElement((VisualElement)element);
            }
        }
    }

    interface IRendererStandIn
    {
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : IRendererStandIn, IDisposable where TView : View
    {
        protected ViewRenderer(Context context)
        {
            Context = context;
        }

        protected Context Context { get; }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected abstract TNativeView CreateNativeControl();

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            Control = CreateNativeControl();
            element.PropertyChanged += (s, e) => OnElementPropertyChanged(s, e);
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>The native text field of an Entry; it keeps what the renderer sets on it.</summary>
    public class FormsEditText
    {
        public int BackgroundResource { get; private set; }
        public global::Android.Content.Res.ColorStateList HintTextColor { get; private set; }
        public (int left, int top, int right, int bottom) Padding { get; private set; }
        public void SetBackgroundResource(int resid) => BackgroundResource = resid;
        public void SetHintTextColor(global::Android.Content.Res.ColorStateList colors) => HintTextColor = colors;
        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override FormsEditText CreateNativeControl() => new FormsEditText();
    }

    /// <summary>A WebView's renderer: loads the source, and runs the scripts the element asks for.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected internal bool IgnoreSourceChanges { get; set; }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);

        protected virtual global::Android.Webkit.WebViewClient GetWebViewClient() => new FormsWebViewClient(this);

        protected virtual FormsWebChromeClient GetFormsWebChromeClient() => new FormsWebChromeClient();

        protected internal void UpdateCanGoBackForward()
        {
            // Only CanGoBack is updated; the real renderer updates CanGoForward as well.
            if (Element != null) ((IWebViewController)Element).CanGoBack = Control.CanGoBack;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            Control.SetWebViewClient(GetWebViewClient());
            Control.SetWebChromeClient(GetFormsWebChromeClient());
            var controller = (IWebViewController)e.NewElement;
            controller.EvalRequested += (s, a) => Control.EvaluateJavascript(a.Script, null);
            controller.EvaluateJavaScriptRequested += script =>
            {
                var result = new TaskCompletionSource<string>();
                Control.EvaluateJavascript(script, new ValueCallback(result));
                return result.Task;
            };
            controller.GoBackRequested += (s, a) => Control.GoBack();
            // Only URL sources are loaded, so an HtmlWebViewSource shows nothing here, unlike the
            // real renderer, which loads HTML strings too.
            if (e.NewElement.Source is UrlWebViewSource source) Control.LoadUrl(source.Url);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Source" && !IgnoreSourceChanges && Element.Source is UrlWebViewSource source)
            {
                Control.LoadUrl(source.Url);
            }
        }

        class ValueCallback : Java.Lang.Object, global::Android.Webkit.IValueCallback
        {
            readonly TaskCompletionSource<string> result;
            public ValueCallback(TaskCompletionSource<string> result) { this.result = result; }
            public void OnReceiveValue(Java.Lang.Object value) => result.TrySetResult(value?.ToString());
        }
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        readonly WebViewRenderer renderer;

        public FormsWebViewClient(WebViewRenderer renderer)
        {
            this.renderer = renderer;
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            renderer.UpdateCanGoBackForward();
        }
    }

    public class FormsWebChromeClient : global::Android.Webkit.WebChromeClient
    {
        const int ChooseFileRequestCode = 1;

        /// <summary>Opens a chooser; its result (a picked file's address, or null) goes to the page's callback.</summary>
        protected bool ChooseFile(global::Android.Webkit.IValueCallback filePathCallback, Intent intent, string title)
        {
            FormsAppCompatActivity.ResultCallbacks[ChooseFileRequestCode] = (resultCode, data) => filePathCallback.OnReceiveValue(resultCode == Result.Ok ? data?.Data : null);
            ((Activity)Xamarin.Forms.Forms.Context).StartActivityForResult(Intent.CreateChooser(intent, title), ChooseFileRequestCode);
            return true;
        }
    }
}
