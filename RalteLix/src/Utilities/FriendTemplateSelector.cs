/*
 * Shows the signed-in user's entry with MeTemplate and everyone else with NotMeTemplate, based on
 * IsMe.
 */
using RalteLix.ViewModels.Partials;
using System;
using Xamarin.Forms;

namespace RalteLix.Utilities
{
    public class FriendTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MeTemplate { get; set; }
        public DataTemplate NotMeTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(
            object item, BindableObject container)
        {
            if (item == null)
            {
                throw new Exception("shouldn't be null");
            }

            // A non-null item must derive from BaseUserInfoViewModel, or the cast throws
            // InvalidCastException.
            if (!((BaseUserInfoViewModel)item).IsMe)
            {
                return NotMeTemplate;
            }

            return MeTemplate;
        }
    }
}
