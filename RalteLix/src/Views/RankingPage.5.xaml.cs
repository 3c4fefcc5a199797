using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/RankingPage.xaml")]
    public partial class RankingPage : ContentPage
    {
    }
}
