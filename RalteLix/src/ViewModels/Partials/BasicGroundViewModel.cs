using Prism.Mvvm;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// A ground as picked for a match: its id, its name and the names of the clubs it is home to.
    /// </summary>
    public class BasicGroundViewModel : BindableBase
    {
        private int _id;
        public int Id { get => _id; set => SetProperty(ref _id, value); }

        private string _name;
        public string Name { get => _name; set => SetProperty(ref _name, value); }

        private string _clubNames;
        public string ClubNames { get => _clubNames; set => SetProperty(ref _clubNames, value); }
    }
}
