/*
 * Event arguments carrying a resource version and an image version string.
 */
using System;
namespace tougou_core.Models.CustomeEventArgs
{
    public class PageConfigVersionArgs : EventArgs
    {
        public string VersionResource { get; set; }
        public string VersionImage { get; set; }
    }
}
