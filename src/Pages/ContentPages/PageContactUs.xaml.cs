/*
 * Content page with no logic of its own; its layout comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Pages.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageContactUs : ContentPage
    {
		public PageContactUs ()
		{
			// Loads the XAML-defined controls, so it must run before any named element is used.
			InitializeComponent ();
        }
	}
}
