using System;
namespace QuaviVex.HybridWebViewLib
{
    /// <summary>
    /// Payload with one string of data, stored unchanged, even when null.
    /// </summary>
    public class JSEventArgs : EventArgs
    {
        public JSEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; set; }
    }
}
