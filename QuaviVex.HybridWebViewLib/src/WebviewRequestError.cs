using System;

namespace QuaviVex.HybridWebViewLib
{
    /// <summary>
    /// Error details from a renderer; all fields stay null unless set.
    /// </summary>
    public class WebviewRequestError : EventArgs
    {
        public WebviewRequestError()
        {
        }

        public String ErrorCode { get; set; }
        public String Description { get; set; }
        public String Url { get; set; }
    }
}
