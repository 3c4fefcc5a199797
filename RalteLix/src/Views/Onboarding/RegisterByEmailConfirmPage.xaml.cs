/*
 * Code-behind for a compiled XAML page that builds its markup, then hides the navigation bar.
 */
using System.Diagnostics.CodeAnalysis;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Onboarding;
using RalteLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Onboarding
{
	[SuppressMessage("Xamarin", "all", Justification = "Design Time Xaml")]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegisterByEmailConfirmPage: ContentPage
	{
		public RegisterByEmailConfirmPage()
		{
			InitializeComponent ();
			// With the bar hidden, a NavigationPage shows no title or back button above this page.
			NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
