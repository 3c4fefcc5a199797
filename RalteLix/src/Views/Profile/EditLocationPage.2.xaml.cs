using RalteLix.Utilities;
using RalteLix.ViewModels.Profile;
using Xamarin.Forms;
using Xamarin.Forms.BetterMaps;

namespace RalteLix.Views.Profile
{
    public partial class EditLocationPage : ContentPage, IHasMap
    {
    }
}
