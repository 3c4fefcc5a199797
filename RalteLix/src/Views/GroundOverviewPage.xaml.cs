using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroundOverviewPage : ContentPage
    {
        public GroundOverviewPage()
        {
            InitializeComponent();

            // Hides the bar only when this page is pushed inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);

            // The review options come from the member piece .5.
            reviewOptionsPopup.PopupView.ContentTemplate = CreateReviewOptionsTemplate();

            // Each review shows through the review row of piece .7.
            BindableLayout.SetItemTemplate(reviewsList, new DataTemplate(new ReviewItemTemplate().LoadDataTemplate));
        }
    }
}
