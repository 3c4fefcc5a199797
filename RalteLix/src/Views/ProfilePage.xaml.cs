/*
 * Page code-behind that hides the navigation bar, builds the review list and options from
 * templates, and hands itself to a map view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalteLix.Utilities;

namespace RalteLix.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ProfilePage : ContentPage, IHasMap
  {
    public ProfilePage()
    {
      // Must run first, because reviews, reviewOptions and mapContainer exist only after the XAML
      // loads.
      InitializeComponent();
      NavigationPage.SetHasNavigationBar(this, false);
      BindableLayout.SetItemTemplate(reviews, LoadDataTemplate());
      reviewOptions.Content = (View)CreateReviewOptionsTemplate().CreateContent();
    }

    public Grid MapContainer => mapContainer;

    protected override void OnBindingContextChanged()
    {
      if (BindingContext is IHasMapViewModel viewModel)
      {
        // Lets the view model reach MapContainer; other binding contexts get no page reference.
        viewModel.View = this;
      }

      base.OnBindingContextChanged();
    }
  }
}
