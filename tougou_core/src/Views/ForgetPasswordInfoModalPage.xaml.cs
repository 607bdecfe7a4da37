/*
 * A modal page whose close icon pops it off the modal stack, which is its only way out because the
 * hardware back button is swallowed. Each time it appears on iOS it either applies fixed safe-area
 * padding or turns on the platform safe-area setting.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuaviVex.CustomControlLib;

using tougou_core.Common.Constants;

namespace tougou_core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgetPasswordInfoModalPage : ContentPage
    {
        public ForgetPasswordInfoModalPage()
        {
            InitializeComponent();

            CloseIcon.EnableTouch(_cLickBackButton);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On this branch the page is padded with the stored insets instead of using
                // SetUseSafeArea.
                if (AppConst.IS_IOS_VER_10)
                {
                    Padding = AppConst.SAFE_INSETS;
                }
                else
                {
                    On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
                }
            }
        }

        private async void _cLickBackButton(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true reports the back press as handled, so Android back does not dismiss
            // the modal.
            return true;
        }
    }
}
