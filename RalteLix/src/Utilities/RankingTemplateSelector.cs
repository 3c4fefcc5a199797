/*
 * Uses the separator template for any item that is not exactly a RankedFriendViewModel, and
 * highlights the ranked entry whose IsMe is true.
 */
using RalteLix.ViewModels.Partials;
using Xamarin.Forms;

namespace RalteLix.Utilities
{
    public class RankingTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RankingPersonTemplate { get; set; }
        public DataTemplate RankingSeperatorTemplate { get; set; }
        public DataTemplate RankingHighlightedPersonTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(
            object item, BindableObject container)
        {
            // This is an exact type comparison, so a subclass of RankedFriendViewModel would also
            // get the separator template.
            if (typeof(RankedFriendViewModel) != item.GetType()) return RankingSeperatorTemplate;
            return ((BaseUserInfoViewModel)item).IsMe ? RankingHighlightedPersonTemplate : RankingPersonTemplate;
        }
    }
}
