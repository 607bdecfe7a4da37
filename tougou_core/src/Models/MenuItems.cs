using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace tougou_core.Models
{
    /// <summary>
    /// One row of the side menu, as the menu list binds it.
    /// </summary>
    public class MenuItems
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public Thickness PaddingTitle { get; set; }
        public int FontSize { get; set; }
        public string Icon { get; set; }
        public int IconHeight { get; set; }
        public Thickness PaddingIcon { get; set; }
        public string Url { get; set; }
        public string Action { get; set; }
        public int Child { get; set; }
        public bool ShowIcon { get; set; }
        public Color BackGround { get; set; }
        public bool ShowVersion { get; set; }
        public string Version { get; set; }
        public string TextColor { get; set; }
        /// <summary>JavaScript run in the page; it goes before Url.</summary>
        public string Script { get; set; }
    }

    public class MenuEventArgs : EventArgs
    {
        public MenuItems Items { get; set; }
    }

    /// <summary>
    /// One menu entry as the menu API sends it; items are its children.
    /// </summary>
    public class MenuItemObject
    {
        public string title { get; set; }
        public string url { get; set; }
        public string action { get; set; }
        public string key { get; set; }
        public string script { get; set; }
        public List<MenuItemObject> items { get; set; }
    }

    /// <summary>
    /// Envelope of a menu API answer: "OK", "NG" or "ERROR" for ForU, "1", "2" or "3" otherwise.
    /// </summary>
    public class MenuObject<T>
    {
        public string result { get; set; }
        public T returnValue { get; set; }
    }

    /// <summary>
    /// The menu of the PW, WS and LC sites, or the notice shown instead of it.
    /// </summary>
    public class ReturnValue
    {
        public string title { get; set; }
        public string detail { get; set; }
        public List<MenuItemObject> menuData { get; set; }
    }

    public enum MenuErrorCode
    {
        LocalError,
        Exeception,
        ApiError
    }
}
