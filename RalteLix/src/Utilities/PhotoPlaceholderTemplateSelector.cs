/*
 * Picks a data template for each photo placeholder item: the add-photo template while its Photo is
 * null, and the show-photo template otherwise.
 */
using RalteLix.ViewModels.Partials;
using Xamarin.Forms;

namespace RalteLix.Utilities
{
    public class PhotoPlaceholderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AddPhotoTemplate { get; set; }
        public DataTemplate ShowPhotoTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Bound items of any other type make this cast throw.
            var photo = (PhotoPlaceholderViewModel)item;

            return photo.Photo == null ? AddPhotoTemplate : ShowPhotoTemplate;
        }
    }
}
