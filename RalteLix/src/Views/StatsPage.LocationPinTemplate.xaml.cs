/*
 * Supplies a data template that builds one map pin per location item, binding its position, label
 * and tint to that item.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Unity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.BetterMaps;

namespace RalteLix.Views
{
    public partial class StatsPage : ContentPage, IHasSnapshotArea
    {
        private static DataTemplate CreateLocationPinTemplate()
        {
            // The factory makes a fresh pin for each templated item, so the path-only bindings
            // below resolve against that item's binding context.
            return new DataTemplate(() =>
            {
                var pin = new Pin();
                // nameof keeps these binding paths in step if the view model's properties are
                // renamed.
                pin.SetBinding(Pin.PositionProperty, nameof(MapLocationViewModel.Position));
                pin.SetBinding(Pin.LabelProperty, nameof(MapLocationViewModel.Description));
                pin.SetBinding(Pin.TintColorProperty, nameof(MapLocationViewModel.Colour));
                return pin;
            });
        }
    }
}
