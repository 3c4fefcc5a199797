/*
 * Code-behind for a compiled XAML page that builds its markup, then hides the navigation bar.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GroundsByLeaguePage : ContentPage
	{
		public GroundsByLeaguePage()
		{
			InitializeComponent();
			// Takes effect only while a NavigationPage hosts this page.
			NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
