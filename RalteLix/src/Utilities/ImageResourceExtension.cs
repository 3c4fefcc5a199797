/*
 * XAML markup extension that loads Source as an embedded image resource from the assembly that
 * contains this class. A null Source yields null.
 */
using System;
using System.Reflection;
using Xamarin.Forms;

namespace RalteLix.Utilities
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
