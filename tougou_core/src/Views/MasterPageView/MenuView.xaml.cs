/*
 * Builds and shows the side menu. getDataMenu builds the header item and the menu entries on a
 * background task and stores them in the two fields. The menu source depends on the configured
 * domain. LoadListView then binds those fields to the header view and the list view. Taps are
 * reported through EventManager events, so other code handles navigation and closing. getDataMenu
 * must finish before the parameterless LoadListView runs; otherwise both bound values are still
 * null.
 */
using QuaviVex.EventManagerLib;
using QuaviVex.SystemManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using tougou_core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace tougou_core.Views.MasterPageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuView : ContentView
    {
        List<MenuItems> data;
        MenuItems HeaderMenuData;
        public MenuView()
        {
            InitializeComponent();
        }

        public Task getDataMenu()
        {
            return Task.Run(() => {
                // menu
                InitHeaderMenu();
                MenuViewModel MViewModel = new MenuViewModel();
                // check domain
                List<MenuItemObject> modelData = null;
                if (Configuration.AppSetting.Config.domain == "ForU")
                {
                    modelData = MViewModel.MergeDataMenuForU();
                }
                else {
                    modelData = MViewModel.MergeDataMenu();
                }
                // ConvertMenu fills a fresh empty list from the merged model data.
                List<MenuItems> _data = MViewModel.ConvertMenu(new List<MenuItems>(), modelData, 0);
                // The first converted entry is dropped, and the entry that moves into first place
                // gets the home icon. For example, [A, B, C] becomes [B, C], with B showing the
                // home icon.
                if (_data != null && _data.Count > 0 && _data[0] != null)
                {
                    _data.RemoveAt(0);
                    if (_data.Count > 0 && _data[0] != null)
                    {
                        _data[0].Icon = Config.AppSetting.IMAGE_HOME;
                    }
                }
                // The field is assigned only once the whole list is ready, so LoadListView never
                // sees a half-built list.
                data = _data;
            });
        }
        public void InitHeaderMenu()
        {
            SystemManager systemManager = new SystemManager();
            HeaderMenuData = new MenuItems();
            HeaderMenuData.BackGround = Color.LightBlue;
            HeaderMenuData.Icon = Config.AppSetting.IMAGE_CLOSE;
            HeaderMenuData.ShowIcon = true;
            HeaderMenuData.TextColor = Config.AppSetting.TextColor;
            HeaderMenuData.IconHeight = 33;
            HeaderMenuData.FontSize = 20;
            HeaderMenuData.ShowVersion = true;
            HeaderMenuData.Version = systemManager.CurrentVersion;
            HeaderMenuData.PaddingIcon = new Thickness(2, 5, 0, 0);
            if (Device.RuntimePlatform == Device.iOS)
            {
                // getDataMenu runs this off the UI thread, so the list view is changed on it.
                Device.BeginInvokeOnMainThread(() => ListViewMenu.SeparatorVisibility = SeparatorVisibility.None);
            }
        }

        public void ScrollTop()
        {
            // Requires ItemsSource to be set and non-empty; on an empty list, index 0 throws.
            ListViewMenu.ScrollTo(((IList)ListViewMenu.ItemsSource)[0],ScrollToPosition.Start,false);
        }

        public void LoadListView()
        {
            HeaderMenu.BindingContext = HeaderMenuData; 
            ListViewMenu.ItemsSource = data;
        }
        public void LoadListView(List<MenuItems> _data)
        {
            // Rebuilds the header so it shows the current version even if getDataMenu never ran.
            InitHeaderMenu();
            HeaderMenu.BindingContext = HeaderMenuData;
            ListViewMenu.ItemsSource = _data;
        }
        void MenuItemTapped(object sender, ItemTappedEventArgs e)
        {
            MenuEventArgs args = new MenuEventArgs();
            args.Items = (MenuItems)e.Item;
            EventManager.Dispatch("MenuTapEvent", sender, args);
            // Only items with a Url close the menu; other items leave it open.
            if (!String.IsNullOrEmpty(args.Items.Url))
            {
                EventManager.Dispatch("CloseMenu", sender, e);
            }

        }
        void MenuItemSelect(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            ((ListView)sender).SelectedItem = null;
        }

        void BtnCloseMenu(object sender, EventArgs e)
        {
            EventManager.Dispatch("CloseMenu", sender, e);
        }
    }
}
