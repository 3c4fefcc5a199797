/*
 * Defines a Xamarin.Forms view that exposes a ground name, three boolean flags and two commands as
 * bindable properties, so a containing page can set or bind them. Each CLR property is a thin
 * wrapper over GetValue and SetValue on its static BindableProperty, so bindings, styles and code
 * all read and write one stored value. The constructor builds the visual tree from XAML compiled
 * at build time.
 */
namespace RalteLix.Controls
{
    using RalteLix.Converters;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitBasicView : ContentView
    {
        #region Fields
        /// <summary>
        /// Defaults to false and binds one-way, so values flow only from the binding source into
        /// this view; OnIsActiveChanged is registered as its change callback.
        /// </summary>
        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create(nameof(IsActive),
                typeof(bool),
                typeof(ProgressSummaryView),
                false,
                BindingMode.OneWay,
                propertyChanged: OnIsActiveChanged);

        /// <summary>
        /// Same shape as IsActive: false by default, one-way, with its own change callback.
        /// </summary>
        public static readonly BindableProperty IsCheckEnabledProperty =
            BindableProperty.Create(nameof(IsCheckEnabled),
                typeof(bool),
                typeof(ProgressSummaryView),
                false,
                BindingMode.OneWay,
                propertyChanged: OnIsCheckEnabledChanged);

        public static readonly BindableProperty IsVisitedProperty =
            BindableProperty.Create(nameof(IsVisited),
                typeof(bool),
                typeof(ProgressSummaryView),
                false,
                BindingMode.OneWay,
                propertyChanged: OnIsVisitedChanged);

        /// <summary>
        /// Defaults to an empty string rather than null, and takes the default binding mode because
        /// none is passed.
        /// </summary>
        public static readonly BindableProperty GroundNameProperty =
            BindableProperty.Create(nameof(GroundName),
                typeof(string),
                typeof(ProgressSummaryView),
                string.Empty);

        /// <summary>
        /// Both command properties default to null until a page binds an ICommand.
        /// </summary>
        public static readonly BindableProperty ClubClickedProperty =
            BindableProperty.Create(nameof(ClubClicked),
                typeof(ICommand),
                typeof(ProgressSummaryView),
                default(ICommand),
                BindingMode.OneWay);

        public static readonly BindableProperty CheckClickedProperty =
            BindableProperty.Create(nameof(CheckClicked),
                typeof(ICommand),
                typeof(ProgressSummaryView),
                default(ICommand),
                BindingMode.OneWay);
        #endregion

        public VisitBasicView()
        {
            // Must run first: it loads the compiled XAML and creates the named child elements.
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Keep these accessors to GetValue and SetValue only, because XAML bindings write the
        /// BindableProperty directly and skip these setters, so extra logic here would not run for
        /// bound values.
        /// </summary>
        public string GroundName
        {
            get { return (string)GetValue(GroundNameProperty); }
            set { SetValue(GroundNameProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public bool IsCheckEnabled
        {
            get { return (bool)GetValue(IsCheckEnabledProperty); }
            set { SetValue(IsCheckEnabledProperty, value); }
        }

        public bool IsVisited
        {
            get { return (bool)GetValue(IsVisitedProperty); }
            set { SetValue(IsVisitedProperty, value); }
        }

        public ICommand ClubClicked
        {
            get { return (ICommand)GetValue(ClubClickedProperty); }
            set { SetValue(ClubClickedProperty, value); }
        }

        public ICommand CheckClicked
        {
            get { return (ICommand)GetValue(CheckClickedProperty); }
            set { SetValue(CheckClickedProperty, value); }
        }
        #endregion

        #region Propertychanged Methods
        private static void OnIsActiveChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void OnIsVisitedChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void OnIsCheckEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
        #endregion
    }
}
