using System;

namespace tougou_core.ViewModels
{
    public class BodyViewModel
    {
        /// <summary>
        /// True for an absolute address with no path below its domain, such as
        /// https://xxxxxxx-xx.net/?pwurlext=1.
        /// </summary>
        public bool isDomainRootUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.AbsolutePath == "/";
        }

        public bool haveString(string source, string part)
        {
            return source != null && part != null && source.Contains(part);
        }
    }
}
