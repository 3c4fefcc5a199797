/*
 * Builds a content page from compiled XAML and hides the navigation bar when hosted in a
 * NavigationPage.
 */
namespace RalteLix.Views
{
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class AnalyticsPage : global::Xamarin.Forms.ContentPage
	{
		public AnalyticsPage()
		{
			InitializeComponent();
			global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
