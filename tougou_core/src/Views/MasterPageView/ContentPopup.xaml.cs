/*
 * A Xamarin.Forms content view whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace tougou_core.Views.MasterPageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentPopup : ContentView
    {
        public ContentPopup()
        {
            // Builds the XAML-declared child elements; without this call the view stays empty.
            InitializeComponent ();
        }
    }
}
