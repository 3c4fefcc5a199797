// Stand-in for Syncfusion's SfRadioGroupKey (Syncfusion.Buttons.XForms): the shared key that makes SfRadioButtons one exclusive group.
using System.Collections.Generic;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>Declared as a resource and given to each SfRadioButton.GroupKey of one group.</summary>
    public class SfRadioGroupKey
    {
        internal List<SfRadioButton> Members { get; } = new List<SfRadioButton>();
    }
}
