/*
 * Builds the app's header bar. On construction it subscribes to two events that show or hide the
 * home icon. It then reads a stored name from local storage and shows a PNG of that name from the
 * documents folder as the logo, or a bundled default image if that file is missing. Tap handlers
 * forward each button press as a named EventManager event; the home button sends a menu-tap event
 * aimed at the configured top page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using tougou_core.Models;
using tougou_core.Configuration;

using QuaviVex.LocalStorageLib;
using QuaviVex.EventManagerLib;
using QuaviVex.ResourcesManager;

namespace tougou_core.Views.MasterPageView {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderView : ContentView
    {
        LocalStorage localStorage;

        /// <summary>
        /// Header bar with home icon, brand logo and menu button.
        /// </summary>
        public HeaderView()
        {
            InitializeComponent();
            RegisterEventListener();

            localStorage = new LocalStorage();
            localStorage.Load("user_system");

            // Fallback name, also used to build the file name "welravex.png".
            string resName = "welravex";
            // The stored name is used only when the load reports error code 0 and a non-empty
            // value; otherwise "welravex" is used.
            if (localStorage.ErrorCode == 0 && !string.IsNullOrEmpty(localStorage.Result.Value))
            {
                resName = localStorage.Result.Value;
            }

            XResourceImage res = new XResourceImage();
            // Points the image lookup at the platform's personal documents folder, so the logo
            // comes from files saved there, not from app resources.
            res.Path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (res.CheckKey(resName + ".png"))
            {
                header_logo.Source = res.LoadByPath(resName + ".png");
            }
            else {
                header_logo.Source = "welravex_default_header_logo.png";
                // When the logo file is absent, the stored "curr_image_version" entry is removed
                // along with falling back to the bundled image.
                localStorage.Delete("curr_image_version");
            }
        }

        void BtnShowMenu(object sender, EventArgs e)
        {
            EventManager.Dispatch("ShowMenu", sender, e);
        }

        void BtnLogo(object sender, EventArgs e)
        {
            EventManager.Dispatch("HomePage", sender, e);
        }

        void BtnHomePage(object sender, EventArgs e)
        {
            // Wraps topPageUrl in a menu item so "MenuTapEvent" listeners handle the home tap the
            // same way as choosing that menu entry.
            MenuEventArgs ev = new MenuEventArgs();
            MenuItems items = new MenuItems();
            items.Url = AppSetting.Config.topPageUrl;
            ev.Items = items;

            EventManager.Dispatch("MenuTapEvent", sender, ev);
        }

        void RegisterEventListener() {
            // Other code shows or hides the home icon by dispatching these event names.
            EventManager.Listen("MenuHiddenIconHome", EventHiddenIconHome);
            EventManager.Listen("MenuShowIconHome", EventShowIconHome);
        }

        void EventHiddenIconHome(object sender, EventArgs e)
        {
            iconHome.IsVisible = false;
        }

        void EventShowIconHome(object sender, EventArgs e)
        {
            iconHome.IsVisible = true;
        }
    }
}
