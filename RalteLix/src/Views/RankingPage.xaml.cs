/*
 * Fills the page's keyed row DataTemplates with factories from nested builder classes once the
 * XAML has loaded, so each list row is built in code; every builder gets this page as its first
 * resource scope.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankingPage : ContentPage
    {
        public RankingPage()
        {
            // Must run first, since the template keys looked up below live in the resources this
            // call loads.
            InitializeComponent();
            // Hides the bar only when this page is hosted inside a NavigationPage.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            // The row templates are built in code (RankingPage.cs, .4, .6, .8): each fills its
            // placeholder DataTemplate, which the selectors already hold.
            LoadTemplate("ClubMeTemplate", new ClubMeTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate);
            // The page in parentValues is searched by the builder's resource lookup before
            // application resources.
            LoadTemplate("ClubFriendTemplate", new ClubFriendTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate);
            LoadTemplate("RankedPersonHighlightedTemplate", new RankedPersonHighlightedTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate);
            LoadTemplate("RankedSeperatorTemplate", new RankingRowTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate);
        }

        /// <summary>
        /// A key missing from Resources throws at the indexer, and a non-DataTemplate value fails
        /// the cast; setting LoadTemplate makes every later row call load for fresh views.
        /// </summary>
        private void LoadTemplate(string key, System.Func<object> load)
        {
            ((IDataTemplate)Resources[key]).LoadTemplate = load;
        }

        private sealed partial class ClubMeTemplate { internal object[] parentValues; internal RankingPage root; }
        private sealed partial class ClubFriendTemplate { internal object[] parentValues; internal RankingPage root; }
        private sealed partial class RankedPersonHighlightedTemplate { internal object[] parentValues; internal RankingPage root; }
    }
}
