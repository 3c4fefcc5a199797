/*
 * Chooses a list template for each contact: inactive users get BasicTemplate and active users get
 * RichTemplate.
 */
using RalteLix.ViewModels.Partials;
using Xamarin.Forms;

namespace RalteLix.Utilities
{
    public class ContactTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BasicTemplate { get; set; }
        public DataTemplate RichTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(
            object item, BindableObject container)
        {
            // Each bound item must be a ContactViewModel so that IsActiveUser can be read from it.
            var contact = item as ContactViewModel;

            if (!contact.IsActiveUser)
            {
                return BasicTemplate;
            }

            return RichTemplate;
        }
    }
}
