/*
 * Event arguments that carry a single settable Url string to handlers.
 */
using System;

namespace tougou_core.Models.CustomEventArgs
{
    public class HomeUrlEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
