using Prism.Mvvm;
using System;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// Abstract bindable image base; Orientation and Uri are auto-properties that raise no change
    /// notifications.
    /// </summary>
    public abstract class PresentableImage : BindableBase
    {
        public ImageOrientation Orientation { get; set; }

        public string Uri { get; set; }


    }
}
