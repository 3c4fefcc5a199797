using Prism.Mvvm;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// One group of clubs under a country header (GroupCountryViewModel).
    /// </summary>
    public class ClubGroupViewModel : BindableBase
    {
    }
}
