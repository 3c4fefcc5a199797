// Stand-in for HtmlLabel (HtmlLabel.Forms.Plugin): a Label whose Text holds HTML; without a renderer the HTML is kept as it is.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
    }
}
