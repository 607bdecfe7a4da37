using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace QuaviVex.HybridWebViewLib
{
    public class HybridWebView : WebView
    {

        #region Properties

        /// <summary>
        /// Keyed by delegate method name; RegisterAction keeps names unique, so the first match by
        /// name is the only one.
        /// </summary>
        List<ItemAction> listAction;
        /// <summary>
        /// Opaque string slot that the control only stores and returns through GetResult and
        /// SetResult.
        /// </summary>
        string Result;
        //=============================
        List<CookieWebview> listCookie { get; set; }
        //=============================
        Dictionary<string, string> header;

        /// <summary>
        /// All options default to off and the user agent to null; platform renderers read these
        /// values.
        /// </summary>
        public static readonly BindableProperty AppCacheEnabledProperty = BindableProperty.Create("AppCacheEnabled", typeof(bool), typeof(HybridWebView), defaultValue: false);
        public static readonly BindableProperty DomStorageEnabledProperty = BindableProperty.Create("DomStorageEnabled", typeof(bool), typeof(HybridWebView), defaultValue: false);
        public static readonly BindableProperty BuiltInZoomControlsProperty = BindableProperty.Create("BuiltInZoomControls", typeof(bool), typeof(HybridWebView), defaultValue: false);
        public static readonly BindableProperty SupportZoomProperty = BindableProperty.Create("SupportZoom", typeof(bool), typeof(HybridWebView), defaultValue: false);
        public static readonly BindableProperty HorizontalScrollBarEnabledProperty = BindableProperty.Create("HorizontalScrollBarEnabled", typeof(bool), typeof(HybridWebView), defaultValue: false);
        public static readonly BindableProperty LongClickableProperty = BindableProperty.Create("LongClickable", typeof(bool), typeof(HybridWebView), defaultValue: false);
        public static readonly BindableProperty UserAgentProperty = BindableProperty.Create("UserAgentString", typeof(string), typeof(HybridWebView), defaultValue: null);

        public bool AppCacheEnabled
        {
            get { return (bool)GetValue(AppCacheEnabledProperty); }
            set { SetValue(AppCacheEnabledProperty, value); }
        }

        public bool DomStorageEnabled
        {
            get { return (bool)GetValue(DomStorageEnabledProperty); }
            set { SetValue(DomStorageEnabledProperty, value); }
        }

        public bool BuiltInZoomControls
        {
            get { return (bool)GetValue(BuiltInZoomControlsProperty); }
            set { SetValue(BuiltInZoomControlsProperty, value); }
        }

        public bool SupportZoom
        {
            get { return (bool)GetValue(SupportZoomProperty); }
            set { SetValue(SupportZoomProperty, value); }
        }

        public bool HorizontalScrollBarEnabled
        {
            get { return (bool)GetValue(HorizontalScrollBarEnabledProperty); }
            set { SetValue(HorizontalScrollBarEnabledProperty, value); }
        }

        public bool LongClickable
        {
            get { return (bool)GetValue(LongClickableProperty); }
            set { SetValue(LongClickableProperty, value); }
        }

        public string UserAgentString
        {
            get { return (string)GetValue(UserAgentProperty); }
            set { SetValue(UserAgentProperty, value); }
        }

        #endregion

        #region Callbacks/Events

        /// <summary>
        /// Raised by DestroyCookies; a platform handler must subscribe, because with no subscriber
        /// the call throws and the exception is only logged.
        /// </summary>
        public event System.Action<Action> eventDestroyCookie;

        //==========================================
        public event EventHandler OnReady = null;
        public event EventHandler OnPageCommitVisible = null;
        public event EventHandler OnError = null;


        #endregion
        /// <summary>
        /// Set by the ready message, by OnReady and by OnPageCommitVisible; nothing here resets it.
        /// </summary>
        bool isReady = false;
        /// <summary>
        /// Stays null until ShouldOverrideUrlLoading is called; renderers fetch it through
        /// GetMethodLoading.
        /// </summary>
        Func<Uri, bool> stopProcessShouldLoading;

        //==========================================
        public HybridWebView() : base()
        {
            // Subscribes to the ready message at construction, so the first one is caught before
            // any page loads.
            Init();
        }



        private void Init()
        {
            listAction = new List<ItemAction>();
            listCookie = new List<CookieWebview>();
            RegisterMessageCenter();
        }

        /// <summary>
        /// Returns -1 when the name is absent, so callers check Exists first.
        /// </summary>
        int getIndexItemAction(string nameAction)
        {
            return listAction.FindIndex(x => x.Name == nameAction);
        }


        void RegisterMessageCenter()
        {
            // Only the ready message this instance sends reaches its handler.
            MessagingCenter.Subscribe<HybridWebView, EventArgs>(this, "HybridWebView_OnReady", (sender, args) =>
            {
                // Unsubscribes on the first message, so the handler runs at most once per
                // instance.
                MessagingCenter.Unsubscribe<HybridWebView, EventArgs>(this, "HybridWebView_OnReady");
                isReady = true;
                if (OnReady != null)
                {
                    OnReady(sender, args);
                }
            }, this);
        }

        public List<ItemAction> GetListAction()
        {
            // Returns the live list, so changes made by the caller affect lookups here.
            return listAction;
        }

        public string GetResult()
        {
            return Result;
        }

        public void SetResult(string result)
        {
            Result = result;
        }

        //=========


        public Dictionary<string, string> GetHeader()
        {
            // Null until SetHeader is called; the dictionary is stored by reference.
            return header;
        }

        public void SetHeader(Dictionary<string, string> header)
        {
            this.header = header;
        }


        //=======
        public Func<Uri, bool> GetMethodLoading()
        {
            return stopProcessShouldLoading;
        }

        //===========
        public void RegisterAction(Action<string> callback)
        {
            if (callback == null)
                return;
            // The method name becomes the key, so each lambda in a class is identified by its
            // generated name rather than a readable one.
            string nameAction = callback.Method.Name;
            if (listAction.Exists(x => x.Name == nameAction))
            {
                // Same name replaces the earlier callback rather than adding a second entry.
                listAction[getIndexItemAction(nameAction)].Action = callback;
            }
            else
            {
                listAction.Add(new ItemAction(callback.Method.Name, callback));
            }
        }

        //=========
        public void RegisterAction(List<Action<string>> listAction)
        {
            // The parameter hides the field; each entry goes through the single-callback overload,
            // so null entries are skipped.
            listAction.ForEach(x => RegisterAction(x));
        }

        //========
        public void CleanAllAction()
        {
            listAction.Clear();
        }

        //========
        public void CleanAction(int index)
        {
            // Out-of-range indexes are ignored and do not throw.
            if (index >= listAction.Count || index < 0)
                return;
            listAction.RemoveAt(index);
        }

        //=========
        public void CleanAction(string nameAction)
        {
            if (listAction.Exists(x => x.Name == nameAction))
            {
                listAction.RemoveAt(getIndexItemAction(nameAction));
            }
        }

        public void InvokeAction(string data, string nameAction)
        {
            if (!listAction.Exists(x => x.Name == nameAction))
                return;
            int index = getIndexItemAction(nameAction);
            // The JavaScript value undefined, sent as that text, reaches the callback as null; a
            // null data here throws instead.
            if (data.Equals("undefined"))
            {
                listAction[index].Action.Invoke(null);
            }
            else
            {
                listAction[index].Action.Invoke(data);
            }
        }
        //==================================

        #region Cookie
        public void SetCookiesSetting(List<CookieWebview> list_cookie)
        {
            listCookie = list_cookie;
        }

        public List<CookieWebview> GetCookiesSetting()
        {
            return listCookie;
        }

        /// <summary>
        /// Escapes backslash first, so later escapes are not doubled; for example it's becomes
        /// it\'s.
        /// </summary>
        static string EscapeJsString(string value)
        {
            if (value == null)
                return value;
            // Only backslash, single quote, CR and LF are escaped, because the value is placed
            // inside a single-quoted JS literal.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// async void: the caller cannot await, and any failure, including a null cookie, is only
        /// logged.
        /// </summary>
        public async void SetCookieAsync(CookieWebview cookie, Action callback)
        {
            try
            {
                // Writes one cookie with no path or expiry attributes, so the browser applies its
                // own defaults.
                await EvaluateJavaScriptAsync("document.cookie = " + "'" + EscapeJsString(cookie.Name) + "=" +
                    EscapeJsString(cookie.Value) + "'");
                if (callback != null)
                {
                    callback();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public async void SetCookie(CookieWebview cookie, Action callback)
        {
            try
            {
                await EvaluateJavaScriptAsync("document.cookie = " + "'" + EscapeJsString(cookie.Name) + "=" +
                    EscapeJsString(cookie.Value) + "'");
                if (callback != null)
                {
                    callback();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void DestroyCookies(Action callback)
        {
            try
            {
                // Renderers receive the callback and are expected to call it when clearing is
                // done.
                eventDestroyCookie(callback);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public async void GetCookie(String name, Action<CookieWebview> callback)
        {
            try
            {
                // When no name matches, the callback still gets this cookie with an empty name and
                // value rather than null.
                CookieWebview cookie = new CookieWebview("", "");
                var objCookies = await EvaluateJavaScriptAsync("document.cookie");
                string stringCookies = objCookies?.ToString();
                // \w+ matches only letters, digits and underscore, so for a=x-y only a=x is read.
                string pattern = @"(\w+)=(\w+)";
                // An empty or unmatched cookie string gives the callback null.
                if (stringCookies == null || stringCookies.Equals(String.Empty) ||
                Regex.IsMatch(stringCookies, pattern) == false)
                {
                    if (callback != null)
                    {
                        callback(null);
                    }
                    return;
                }
                MatchCollection matchCollectionCookies = Regex.Matches(stringCookies, pattern);
                foreach (Match m in matchCollectionCookies)
                {

                    if (m.Groups[1].Value == name)
                    {
                        cookie.Name = m.Groups[1].Value;
                        cookie.Value = m.Groups[2].Value;
                        // Takes the first pair with that name, left to right.
                        break;
                    }
                }
                if (callback != null)
                {
                    callback(cookie);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public async void GetCookies(Action<List<CookieWebview>> callback)
        {
            try
            {
                List<CookieWebview> listCookies = new List<CookieWebview>();
                var objCookies = await EvaluateJavaScriptAsync("document.cookie");
                string stringCookies = objCookies?.ToString();
                string pattern = @"(\w+)=(\w+)";
                // Unlike GetCookie, there is no explicit empty check; an empty string fails the
                // regex and still gives null.
                if (stringCookies == null || Regex.IsMatch(stringCookies, pattern) == false)
                {
                    if (callback != null)
                    {
                        callback(null);
                    }
                    return;
                }
                MatchCollection matchCollection = Regex.Matches(stringCookies, pattern);
                foreach (Match m in matchCollection)
                {
                    // Duplicate names are all kept, in page order.
                    listCookies.Add(new CookieWebview(m.Groups[1].Value, m.Groups[2].Value));
                }
                if (callback != null)
                {
                    callback(listCookies);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }




        #endregion


        /// <summary>
        /// Replaces any earlier predicate; only one is kept at a time.
        /// </summary>
        public void ShouldOverrideUrlLoading(Func<Uri, bool> action)
        {
            stopProcessShouldLoading = action;
        }

        //==============================
        /// <summary>
        /// Called from each renderer, so that we can raise the relevant event handlers. So x renderers
        /// plug into this single point so there is no duplication logic, and all handled in a single place.
        /// </summary>
        public void OnWebViewCallback(string eventName, EventArgs args)
        {
            switch (eventName)
            {
                case "HybridWebView_OnReady":
                    isReady = true;
                    if (OnReady != null)
                        OnReady(this, args);
                    break;
                case "HybridWebView_OnPageCommitVisible":
                    // A visible page also counts as ready, even when OnReady was never raised.
                    isReady = true;
                    if (OnPageCommitVisible != null)
                        OnPageCommitVisible(this, args);
                    break;
                // Unknown event names are ignored without error.
                case "HybridWebView_OnError":
                    if (OnError != null)
                        OnError(this, args);
                    break;
            }
        }
    }
}
