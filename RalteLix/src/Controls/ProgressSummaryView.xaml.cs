using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Controls
{
    /// <summary>
    /// Card for one achievement: its badge, its name, "current/max grounds" and a bar filled in
    /// proportion, e.g. 40 of 92 fills 40/92 of the bar. The inner Grid binds to this view, so
    /// the XAML reads these properties; a tap anywhere on the card runs Clicked.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressSummaryView : ContentView
    {
        public static readonly BindableProperty IconUriProperty =
            BindableProperty.Create(nameof(IconUri), typeof(string), typeof(ProgressSummaryView), string.Empty);

        public static readonly BindableProperty NameProperty =
            BindableProperty.Create(nameof(Name), typeof(string), typeof(ProgressSummaryView), string.Empty);

        public static readonly BindableProperty MaxValueProperty =
            BindableProperty.Create(nameof(MaxValue), typeof(int), typeof(ProgressSummaryView), 0,
                propertyChanged: OnProgressChanged);

        public static readonly BindableProperty CurrentValueProperty =
            BindableProperty.Create(nameof(CurrentValue), typeof(int), typeof(ProgressSummaryView), 0,
                propertyChanged: OnProgressChanged);

        /// <summary>
        /// Bound to the tap recognizer on the outer Grid; null by default, so a tap does nothing
        /// until a command is bound.
        /// </summary>
        public static readonly BindableProperty ClickedProperty =
            BindableProperty.Create(nameof(Clicked), typeof(ICommand), typeof(ProgressSummaryView), default(ICommand));

        public ProgressSummaryView()
        {
            // Creates the bar's two columns that UpdateBar sizes, so it must run first.
            InitializeComponent();
            UpdateBar();
        }

        public string IconUri
        {
            get => (string)GetValue(IconUriProperty);
            set => SetValue(IconUriProperty, value);
        }

        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public int MaxValue
        {
            get => (int)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public int CurrentValue
        {
            get => (int)GetValue(CurrentValueProperty);
            set => SetValue(CurrentValueProperty, value);
        }

        public ICommand Clicked
        {
            get => (ICommand)GetValue(ClickedProperty);
            set => SetValue(ClickedProperty, value);
        }

        static void OnProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ProgressSummaryView)?.UpdateBar();
        }

        /// <summary>
        /// Gives the achieved column CurrentValue stars and the other column the rest up to
        /// MaxValue. CurrentValue is kept between 0 and MaxValue; with MaxValue 0 the bar is
        /// empty.
        /// </summary>
        private void UpdateBar()
        {
            if (achievedColumn == null || remainingColumn == null)
                return;

            if (MaxValue <= 0)
            {
                achievedColumn.Width = new GridLength(0, GridUnitType.Star);
                remainingColumn.Width = new GridLength(1, GridUnitType.Star);
                return;
            }

            var current = Math.Max(0, Math.Min(CurrentValue, MaxValue));
            achievedColumn.Width = new GridLength(current, GridUnitType.Star);
            remainingColumn.Width = new GridLength(MaxValue - current, GridUnitType.Star);
        }
    }
}
