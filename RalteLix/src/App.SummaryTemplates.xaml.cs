/*
 * Builds the view trees for four kinds of summary items in code, without XAML. Each loader creates
 * a fresh summary control, binds its properties to named paths on whatever binding context the
 * view ends up with, sets a fixed margin, then wraps the control in a ContentView and returns it
 * as object. The two progress loaders also apply a platform-dependent horizontal shift. The
 * loaders share no state, so each call yields an independent tree.
 */
using Prism.Unity;
using Xamarin.Forms;
using RalteLix.Controls;

namespace RalteLix
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Gives -1 on iOS and 0 on every other platform; only the two progress loaders use it, as
        /// the control's TranslationX.
        /// </summary>
        private static double SummaryTranslationX()
        {
            return Device.RuntimePlatform == Device.iOS ? -1d : 0d;
        }

        /// <summary>
        /// The item is expected to expose IconUri, ClickedCommand, Name, Max and Current. The
        /// margin of 20 sits only below the control, spacing stacked items vertically.
        /// </summary>
        private static object LoadProgressSummaryTemplate()
        {
            var summary = new ProgressSummaryView();
            summary.SetBinding(ProgressSummaryView.IconUriProperty, "IconUri");
            summary.SetBinding(ProgressSummaryView.ClickedProperty, "ClickedCommand");
            summary.SetValue(View.MarginProperty, new Thickness(0.0, 0.0, 0.0, 20.0));
            summary.SetBinding(ProgressSummaryView.NameProperty, "Name");
            summary.SetBinding(ProgressSummaryView.MaxValueProperty, "Max");
            summary.SetBinding(ProgressSummaryView.CurrentValueProperty, "Current");
            summary.SetValue(VisualElement.TranslationXProperty, SummaryTranslationX());
            var content = new ContentView();
            content.SetValue(ContentView.ContentProperty, summary);
            return content;
        }

        /// <summary>
        /// Bindings match the plain progress loader exactly; only the margin differs, with 20 on
        /// the left and right and nothing below.
        /// </summary>
        private static object LoadInsetProgressSummaryTemplate()
        {
            var summary = new ProgressSummaryView();
            summary.SetBinding(ProgressSummaryView.IconUriProperty, "IconUri");
            summary.SetBinding(ProgressSummaryView.ClickedProperty, "ClickedCommand");
            summary.SetValue(View.MarginProperty, new Thickness(20.0, 0.0, 20.0, 0.0));
            summary.SetBinding(ProgressSummaryView.NameProperty, "Name");
            summary.SetBinding(ProgressSummaryView.MaxValueProperty, "Max");
            summary.SetBinding(ProgressSummaryView.CurrentValueProperty, "Current");
            summary.SetValue(VisualElement.TranslationXProperty, SummaryTranslationX());
            var content = new ContentView();
            content.SetValue(ContentView.ContentProperty, summary);
            return content;
        }

        /// <summary>
        /// Binds two distance values instead of a name and progress values, and applies no platform
        /// shift.
        /// </summary>
        private static object LoadDistanceSummaryTemplate()
        {
            var summary = new DistanceSummaryView();
            summary.SetBinding(DistanceSummaryView.IconUriProperty, "IconUri");
            summary.SetBinding(DistanceSummaryView.ClickedProperty, "ClickedCommand");
            summary.SetValue(View.MarginProperty, new Thickness(0.0, 0.0, 0.0, 20.0));
            summary.SetBinding(DistanceSummaryView.GroundsDistanceProperty, "GroundsDistance");
            summary.SetBinding(DistanceSummaryView.MatchesDistanceProperty, "MatchesDistance");
            var content = new ContentView();
            content.SetValue(ContentView.ContentProperty, summary);
            return content;
        }

        private static object LoadVisitSummaryTemplate()
        {
            var summary = new VisitSummaryView();
            summary.SetBinding(VisitSummaryView.IsCheckEnabledProperty, "IsEditable");
            summary.SetBinding(VisitSummaryView.CheckClickedProperty, "CheckClickedCommand");
            summary.SetBinding(VisitSummaryView.ClubClickedProperty, "ClickedCommand");
            // Binding mode OneTime reads Visited once, when the binding context is set. Later
            // changes on the item are not pushed to the view, unlike the other bindings here,
            // which use each property's default mode.
            summary.SetBinding(VisitSummaryView.IsVisitedProperty, new Binding("Visited", BindingMode.OneTime));
            summary.SetBinding(VisitSummaryView.ClubBadgeUriProperty, "BadgeUri");
            summary.SetBinding(VisitSummaryView.ClubNameProperty, "ClubName");
            summary.SetBinding(VisitSummaryView.GroundNameProperty, "GroundName");
            summary.SetBinding(VisitSummaryView.IsActiveProperty, "GroundIsActive");
            // The bottom margin of 45 is larger than the 20 used by the other loaders.
            summary.SetValue(View.MarginProperty, new Thickness(0.0, 0.0, 0.0, 45.0));
            var content = new ContentView();
            content.SetValue(ContentView.ContentProperty, summary);
            return content;
        }
    }
}
