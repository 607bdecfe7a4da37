using System;

namespace QuaviVex.HybridWebViewLib
{
    /// <summary>
    /// Event payload that carries one CookieWebview, passed as is and never copied.
    /// </summary>
    public class CookieEventArgs : EventArgs
    {
        public CookieEventArgs(CookieWebview data)
        {
            Cookie = data;
        }

        public CookieWebview Cookie { get; set; }
    }
}
