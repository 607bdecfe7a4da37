/*
 * Event data that carries one settable string, Text, which stays null until assigned.
 */
using System;

namespace tougou_core.Views
{
    public class TextNumberCurentEventArgs : EventArgs
    {
        public string Text { get; set; }
    }
}
