// Stand-in for Syncfusion's SfShimmer (Syncfusion.Core.XForms): shows its CustomView (the loading placeholder) while IsActive, and its Content otherwise.
using Xamarin.Forms;

namespace Syncfusion.XForms.Shimmer
{
    /// <summary>
    /// A loading placeholder without a renderer. It is a Grid with two holders, one for
    /// <see cref="CustomView"/> and one for <see cref="Content"/>; exactly one of them is visible
    /// (IsVisible), according to <see cref="IsActive"/>.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class SfShimmer : Grid
    {
        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(SfShimmer), true,
                propertyChanged: (b, o, n) => ((SfShimmer)b).UpdateVisibility());

        public static readonly BindableProperty CustomViewProperty =
            BindableProperty.Create(nameof(CustomView), typeof(View), typeof(SfShimmer), null,
                propertyChanged: (b, o, n) => ((SfShimmer)b)._customHolder.Content = (View)n);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(SfShimmer), null,
                propertyChanged: (b, o, n) => ((SfShimmer)b)._contentHolder.Content = (View)n);

        private readonly ContentView _customHolder = new ContentView();
        private readonly ContentView _contentHolder = new ContentView();

        public SfShimmer()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            Children.Add(_customHolder);
            Children.Add(_contentHolder);
            UpdateVisibility();
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        /// <summary>The placeholder shown while loading.</summary>
        public View CustomView
        {
            get => (View)GetValue(CustomViewProperty);
            set => SetValue(CustomViewProperty, value);
        }

        /// <summary>The real content, shown once loading is over.</summary>
        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private void UpdateVisibility()
        {
            _customHolder.IsVisible = IsActive;
            _contentHolder.IsVisible = !IsActive;
        }
    }
}
