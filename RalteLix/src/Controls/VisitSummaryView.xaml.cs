/*
 * A Xamarin.Forms content view that exposes bindable properties for a ground name, a club name, a
 * club badge URI, two commands and three flags, so XAML bindings can fill it. Only IsActive is
 * acted on in code: its change callback rewrites the text of the homeOf element. The other
 * properties are plain values that the markup reads. By default the strings are empty, the
 * commands are null and the flags are false.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitSummaryView : ContentView
    {
        public VisitSummaryView()
        {
            // Builds the elements declared in the XAML, including homeOf. OnIsActiveChanged writes
            // to homeOf, so this has to run before any IsActive value reaches the callback.
            InitializeComponent();
        }

        /// <summary>
        /// IsActive defaults to false. A Xamarin.Forms change callback runs only when the value
        /// actually changes, so binding false leaves homeOf with whatever text the markup gave it.
        /// Only a later change to true, or from true back to false, sets the text.
        /// </summary>
        public static readonly BindableProperty IsActiveProperty = BindableProperty
            .Create(nameof(IsActive), typeof(bool), typeof(ProgressSummaryView), default(bool), BindingMode.OneWay, propertyChanged: OnIsActiveChanged);
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public static readonly BindableProperty IsCheckEnabledProperty = BindableProperty
            .Create(nameof(IsCheckEnabled), typeof(bool), typeof(ProgressSummaryView), default(bool), BindingMode.OneWay, propertyChanged: OnIsCheckEnabledChanged);
        public bool IsCheckEnabled
        {
            get { return (bool)GetValue(IsCheckEnabledProperty); }
            set { SetValue(IsCheckEnabledProperty, value); }
        }

        public static readonly BindableProperty IsVisitedProperty = BindableProperty
            .Create(nameof(IsVisited), typeof(bool), typeof(ProgressSummaryView), default(bool), BindingMode.OneWay, propertyChanged: OnIsVisitedChanged);
        public bool IsVisited
        {
            get { return (bool)GetValue(IsVisitedProperty); }
            set { SetValue(IsVisitedProperty, value); }
        }

        /// <summary>
        /// The string properties default to string.Empty rather than null, so bindings that read
        /// them get an empty string until a value is set.
        /// </summary>
        public static readonly BindableProperty GroundNameProperty = BindableProperty
            .Create(nameof(GroundName), typeof(string), typeof(ProgressSummaryView), string.Empty);
        public string GroundName
        {
            get { return (string)GetValue(GroundNameProperty); }
            set { SetValue(GroundNameProperty, value); }
        }

        public static readonly BindableProperty ClubBadgeUriProperty = BindableProperty
            .Create(nameof(ClubBadgeUri), typeof(string), typeof(ProgressSummaryView), string.Empty);
        public string ClubBadgeUri
        {
            get { return (string)GetValue(ClubBadgeUriProperty); }
            set { SetValue(ClubBadgeUriProperty, value); }
        }

        public static readonly BindableProperty ClubNameProperty = BindableProperty
            .Create(nameof(ClubName), typeof(string), typeof(ProgressSummaryView), string.Empty);
        public string ClubName
        {
            get { return (string)GetValue(ClubNameProperty); }
            set { SetValue(ClubNameProperty, value); }
        }

        /// <summary>
        /// The default is null, so the click does nothing through this property until a command is
        /// bound.
        /// </summary>
        public static readonly BindableProperty ClubClickedProperty = BindableProperty
            .Create(nameof(ClubClicked), typeof(ICommand), typeof(ProgressSummaryView), null, BindingMode.OneWay);
        public ICommand ClubClicked
        {
            get { return (ICommand)GetValue(ClubClickedProperty); }
            set { SetValue(ClubClickedProperty, value); }
        }

        public static readonly BindableProperty CheckClickedProperty = BindableProperty
            .Create(nameof(CheckClicked), typeof(ICommand), typeof(ProgressSummaryView), null, BindingMode.OneWay);
        public ICommand CheckClicked
        {
            get { return (ICommand)GetValue(CheckClickedProperty); }
            set { SetValue(CheckClickedProperty, value); }
        }

        static void OnIsActiveChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The pattern match both casts and guards the input. Any bindable object that is not a
            // VisitSummaryView is ignored.
            if (!(bindable is VisitSummaryView summary))
                return;

            var isActive = (bool)newValue;
            // For example, true gives "home of " and false gives "historic home of ".
            summary.homeOf.Text = isActive ? @"home of " : @"historic home of ";
        }

        static void OnIsVisitedChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        static void OnIsCheckEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
    }
}
