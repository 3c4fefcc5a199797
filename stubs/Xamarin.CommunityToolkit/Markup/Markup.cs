// Stand-in for Xamarin.CommunityToolkit's C# markup helpers (Xamarin.CommunityToolkit.Markup): fluent Grid placement (Row, Column, RowSpan) and Bind.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class GridPlacementExtensions
    {
        public static TBindable Row<TBindable>(this TBindable bindable, int row) where TBindable : BindableObject
        {
            Grid.SetRow(bindable, row);
            return bindable;
        }

        public static TBindable Column<TBindable>(this TBindable bindable, int column) where TBindable : BindableObject
        {
            Grid.SetColumn(bindable, column);
            return bindable;
        }

        public static TBindable RowSpan<TBindable>(this TBindable bindable, int span) where TBindable : BindableObject
        {
            Grid.SetRowSpan(bindable, span);
            return bindable;
        }
    }

    public static class MarkupBindingExtensions
    {
        /// <summary>Binds <paramref name="targetProperty"/> to <paramref name="path"/> on the BindingContext.</summary>
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".")
            where TBindable : BindableObject
        {
            // No binding mode, converter or source can be given here, unlike the library's Bind,
            // so the binding always uses the target property's default mode.
            bindable.SetBinding(targetProperty, new Binding(path));
            return bindable;
        }
    }
}
