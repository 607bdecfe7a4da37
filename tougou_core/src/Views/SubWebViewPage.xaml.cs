/*
 * A Xamarin.Forms page that shows its XAML layout, or, given a url, replaces that layout with a
 * BodyView built from it.
 */
using QuaviVex.ResourcesManager;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;


namespace tougou_core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
   
        public partial class SubWebViewPage : ContentPage
    {
		
		public SubWebViewPage()
		{
			
			InitializeComponent();
		}
        public SubWebViewPage(string url)
        {
            InitializeComponent();
            // This runs after InitializeComponent, so it replaces the XAML-loaded content instead
            // of being overwritten by it.
            this.Content = new BodyView(url);


        }
    }
}
