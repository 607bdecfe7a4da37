/*
 * Event data that carries one URL to a handler.
 */
using System;

namespace tougou_core.Models.CustomEventArgs
{
    public class SubWebViewArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
