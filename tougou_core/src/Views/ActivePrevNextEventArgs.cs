/*
 * Event data that carries two settable integers, PageCnt and MaxPage, both starting at zero.
 */
using System;

namespace tougou_core.Views
{
    public class ActivePrevNextEventArgs : EventArgs
    {
        public int PageCnt { get; set; }
        public int MaxPage { get; set; }
    }
}
