// Stand-in for Prism's IActiveAware (Prism): a tab page or its view model told when its tab is the selected one.
using System;

namespace Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
