/*
 * Selects a gallery layout template by the item's exact runtime type. That type is matched against
 * the layout classes that share the names of the five template properties. Any other type throws.
 */
using RalteLix.ViewModels.Partials;
using System;
using Xamarin.Forms;

namespace RalteLix.Utilities
{
    public class ImageGalleryTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LeftHandDoubleHorizontal { get; set; }
        public DataTemplate FullWidthHorizontal { get; set; }
        public DataTemplate LeftHandSingleVertical { get; set; }
        public DataTemplate DoubleVertical { get; set; }
        public DataTemplate SingleVertical { get; set; }

        protected override DataTemplate OnSelectTemplate(
            object item, BindableObject container)
        {
            // A null item yields no template rather than an exception.
            if (item == null)
            {
                return null;
            }

            var type = item.GetType();
            // Comparing Type objects with == checks for the exact type, so a subclass of a layout
            // type falls through to the exception.
            if (type == typeof(LeftHandDoubleHorizontal))
            {
                return LeftHandDoubleHorizontal;
            }
            else if (type == typeof(FullWidthHorizontal))
            {
                return FullWidthHorizontal;
            }
            else if (type == typeof(LeftHandSingleVertical))
            {
                return LeftHandSingleVertical;
            }
            else if (type == typeof(DoubleVertical))
            {
                return DoubleVertical;
            }
            else if (type == typeof(SingleVertical))
            {
                return SingleVertical;
            }

            throw new Exception("Invalid image layout type");
        }
    }
}
