using Xamarin.Forms;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using RalteLix.Utilities;
using Sharpnado.CollectionView;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedPage : IHasCollectionView
    {
    }
}
