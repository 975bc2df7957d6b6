using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MobileApp.Pages.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormsNativeVideoPlayer : ContentPage
    {
		ContentView videoPlayer;
        public FormsNativeVideoPlayer()
        {
            InitializeComponent();

			videoPlayer = new ContentView ();
			videoPlayer.WidthRequest = App.ScreenWidth;
			videoPlayer.HeightRequest = App.ScreenHeight;
						 
            StackLayout stackLayout = new StackLayout ();
			stackLayout.Children.Add (videoPlayer); 
			this.Content = stackLayout;

			if (Device.RuntimePlatform == Device.Android) {
				NavigationPage.SetHasNavigationBar (this, false);
			}
				
        }

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			// Wider than tall is landscape, so the area fills the screen; in portrait it takes
			// half the width and half the height. A square size takes the full size too. Each
			// size is set once a pass, as a change to it starts another layout.
			if (width > height)
			{
				videoPlayer.WidthRequest = App.ScreenWidth;
				videoPlayer.HeightRequest = App.ScreenHeight;
			}
			else if (width < height)
			{
				videoPlayer.WidthRequest = App.ScreenWidth/2.0;
				videoPlayer.HeightRequest = App.ScreenHeight/2.0;
			}
			else
			{
				videoPlayer.WidthRequest = App.ScreenWidth;
				videoPlayer.HeightRequest = App.ScreenHeight;
			}

			// Sizes must be set before the base pass, so the children are measured with the
			// requests chosen for the current orientation.
			base.LayoutChildren(x, y, width, height);
		}

    }
}
