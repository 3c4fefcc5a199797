// Stand-in for Syncfusion's SfPopupLayout (Syncfusion.SfPopupLayout.XForms): a ContentView around the page content that opens and closes a PopupView built from its ContentTemplate.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    /// <summary>
    /// A popup host without a renderer. <see cref="ContentView.Content"/> is the ordinary content.
    /// While <see cref="IsOpen"/> is true, <see cref="PopupView"/>'s Content holds a view freshly
    /// built from its ContentTemplate, with this layout's BindingContext; a host shows that view on
    /// top. The PopupView is not one of this layout's logical children (so walking the tree does
    /// not meet it), but its Parent is this layout, so bindings and resource look-ups work.
    /// </summary>
    public class SfPopupLayout : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));

        public static readonly BindableProperty PopupViewProperty =
            BindableProperty.Create(nameof(PopupView), typeof(PopupView), typeof(SfPopupLayout), null,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnPopupViewChanged((PopupView)o, (PopupView)n));

        public SfPopupLayout()
        {
            PopupView = new PopupView();
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public PopupView PopupView
        {
            get => (PopupView)GetValue(PopupViewProperty);
            set => SetValue(PopupViewProperty, value);
        }

        /// <summary>Opens the popup (IsOpen = true).</summary>
        public void Show()
        {
            IsOpen = true;
        }

        /// <summary>Closes the popup (IsOpen = false); what a tap outside the popup does.</summary>
        public void Dismiss()
        {
            IsOpen = false;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (PopupView != null)
            {
                SetInheritedBindingContext(PopupView, BindingContext);
            }
        }

        private void OnPopupViewChanged(PopupView oldView, PopupView newView)
        {
            if (oldView != null)
            {
                oldView.Content = null;
                oldView.Parent = null;
            }

            if (newView != null)
            {
                newView.Parent = this;
                SetInheritedBindingContext(newView, BindingContext);
                if (IsOpen)
                {
                    newView.Build();
                }
            }
        }

        private void OnIsOpenChanged(bool isOpen)
        {
            if (isOpen)
            {
                PopupView?.Build();
            }
            else if (PopupView != null)
            {
                PopupView.Content = null;
            }
        }
    }

    public enum AutoSizeMode
    {
        None,
        Height
    }

    /// <summary>
    /// The popup itself: its <see cref="ContentTemplate"/> is turned into
    /// <see cref="ContentView.Content"/> each time the popup opens; Content is null while closed.
    /// </summary>
    public class PopupView : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView), null,
                propertyChanged: (b, o, n) =>
                {
                    var view = (PopupView)b;
                    if (view.Parent is SfPopupLayout layout && layout.IsOpen)
                    {
                        view.Build();
                    }
                });

        public static readonly BindableProperty ShowHeaderProperty =
            BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(PopupView), true);

        public static readonly BindableProperty ShowFooterProperty =
            BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(PopupView), true);

        public static readonly BindableProperty AutoSizeModeProperty =
            BindableProperty.Create(nameof(AutoSizeMode), typeof(AutoSizeMode), typeof(PopupView), AutoSizeMode.None);

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public bool ShowHeader
        {
            get => (bool)GetValue(ShowHeaderProperty);
            set => SetValue(ShowHeaderProperty, value);
        }

        public bool ShowFooter
        {
            get => (bool)GetValue(ShowFooterProperty);
            set => SetValue(ShowFooterProperty, value);
        }

        public AutoSizeMode AutoSizeMode
        {
            get => (AutoSizeMode)GetValue(AutoSizeModeProperty);
            set => SetValue(AutoSizeModeProperty, value);
        }

        internal void Build()
        {
            var template = ContentTemplate;
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(BindingContext, this);
            }

            var created = template?.CreateContent();
            Content = created is ViewCell cell ? cell.View : created as View;
        }
    }
}
