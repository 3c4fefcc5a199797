// Stand-in for Prism's NavigationParameters (Prism.Navigation): parameters built in code or read from a URI query string; navigation stamps the mode on them.
using Prism.Common;

namespace Prism.Navigation
{
    public class NavigationParameters : ParametersBase, INavigationParameters
    {
        public NavigationParameters()
        {
        }

        public NavigationParameters(string query) : base(query)
        {
        }

        /// <summary>Set by the navigation service on the copy it hands to the pages.</summary>
        internal NavigationMode? Mode { get; set; }

        /// <summary>A copy of the caller's parameters (after any query values) stamped with the mode.</summary>
        internal static NavigationParameters For(NavigationMode mode, INavigationParameters source, string query = null)
        {
            var copy = new NavigationParameters(query) { Mode = mode };
            if (source != null)
                foreach (var entry in source)
                    copy.Add(entry.Key, entry.Value);
            return copy;
        }
    }
}
