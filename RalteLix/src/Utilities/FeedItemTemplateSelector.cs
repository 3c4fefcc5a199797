/*
 * Picks the data template for each feed entry from its FeedItemType, with one settable template
 * per type, so one list can show status updates, visits, joins, matches, adverts, donation and
 * feedback entries differently. The templates must be assigned before the list renders, because an
 * unset property yields null for its type.
 */
using RalteLix.ViewModels.Partials;
using Xamarin.Forms;

namespace RalteLix.Utilities
{
    public class FeedItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StatusUpdateTemplate { get; set; }
        public DataTemplate VisitedTemplate { get; set; }
        public DataTemplate JoinedTemplate { get; set; }

        public DataTemplate MatchTemplate { get; set; }
        public DataTemplate AdvertTemplate { get; set; }
        public DataTemplate DonateTemplate { get; set; }
        public DataTemplate FeedbackTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(
            object item, BindableObject container)
        {
            // Each item must be a FeedItemViewModel, since Type is read directly from the cast
            // result.
            var feedItem = item as FeedItemViewModel;

            switch (feedItem.Type)
            {
                case FeedItemType.StatusUpdate:
                    return StatusUpdateTemplate;
                case FeedItemType.Visited:
                    return VisitedTemplate;
                case FeedItemType.Joined:
                    return JoinedTemplate;
                case FeedItemType.Match:
                    return MatchTemplate;
                case FeedItemType.Advert:
                    return AdvertTemplate;
                case FeedItemType.Donate:
                    return DonateTemplate;
                case FeedItemType.Feedback:
                    return FeedbackTemplate;
                // A type outside the seven listed cases gets no template.
                default:
                    return null;
            }
        }
    }
}
