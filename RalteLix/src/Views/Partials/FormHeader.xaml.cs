using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Partials
{
    /// <summary>
    /// Heading of a form page: a bold centred title, then whatever the page puts in
    /// SubHeadingContentTemplate. Only the title binds to this view; the sub heading keeps the
    /// binding context this view inherits from the page, so it can bind the page's view model.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormHeader : ContentView
    {
        public static readonly BindableProperty HeadingProperty =
            BindableProperty.Create(nameof(Heading), typeof(string), typeof(FormHeader), string.Empty);

        /// <summary>
        /// Built into the slot under the heading; null leaves the slot empty.
        /// </summary>
        public static readonly BindableProperty SubHeadingContentTemplateProperty =
            BindableProperty.Create(nameof(SubHeadingContentTemplate), typeof(ControlTemplate), typeof(FormHeader), null);

        public FormHeader()
        {
            InitializeComponent();
        }

        public string Heading
        {
            get => (string)GetValue(HeadingProperty);
            set => SetValue(HeadingProperty, value);
        }

        public ControlTemplate SubHeadingContentTemplate
        {
            get => (ControlTemplate)GetValue(SubHeadingContentTemplateProperty);
            set => SetValue(SubHeadingContentTemplateProperty, value);
        }
    }
}
