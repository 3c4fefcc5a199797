/*
 * Chooses a photo slot template from PhotoPlaceholderType: Show, Add and Empty map to their own
 * templates, and every other type falls back to ShowMorePhotoTemplate.
 */
using RalteLix.ViewModels.Partials;
using Xamarin.Forms;

namespace RalteLix.Utilities
{
    public class PhotoPlaceholderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AddPhotoTemplate { get; set; }
        public DataTemplate ShowPhotoTemplate { get; set; }
        public DataTemplate ShowMorePhotoTemplate { get; set; }
        public DataTemplate EmptyPhotoTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(
            object item, BindableObject container)
        {
            // The item must be a PhotoPlaceholderViewModel; each branch casts it again before
            // reading Type.
            if (((PhotoPlaceholderViewModel)item).Type == PhotoPlaceholderType.Show)
            {
                return ShowPhotoTemplate;
            }
            else if (((PhotoPlaceholderViewModel)item).Type == PhotoPlaceholderType.Add)
            {
                return AddPhotoTemplate;
            }
            else if (((PhotoPlaceholderViewModel)item).Type == PhotoPlaceholderType.Empty)
            {
                return EmptyPhotoTemplate;
            }
            
            // Reached for any type not matched above, so a newly added placeholder type also gets
            // the "show more" template.
            return ShowMorePhotoTemplate;
        }
    }
}
