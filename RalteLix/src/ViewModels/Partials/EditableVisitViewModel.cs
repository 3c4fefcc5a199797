using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// A visited ground whose tick can be changed. Ticking or unticking puts the ground visit into
    /// the visits service's batch, unless SuppressMessages is set while the row is filled from
    /// saved visits. A ground with matches recorded at it is not editable.
    /// </summary>
    public class EditableVisitViewModel : VisitViewModel
    {
        private readonly IVisitsService _visits;

        public EditableVisitViewModel(INavigationService navigationService, IVisitsService visits) : base(navigationService)
        {
            _visits = visits;
            CheckClickedCommand = new AsyncCommand(CheckClicked);
        }

        private Task CheckClicked()
        {
            if (IsEditable)
            {
                Visited = !Visited;
            }

            return Task.CompletedTask;
        }

        public bool SuppressMessages { get; set; }

        public Guid VisitId { get; set; }

        private bool _isEditable = true;
        public bool IsEditable
        {
            get => _isEditable;
            set => SetProperty(ref _isEditable, value);
        }

        private bool _visited;
        public bool Visited
        {
            get => _visited;
            set
            {
                if (SetProperty(ref _visited, value) && !SuppressMessages)
                {
                    var visit = new VisitCompact
                    {
                        Id = VisitId,
                        GroundId = GroundId,
                        Date = DateTime.UtcNow,
                        VisitType = (int)VisitSummaryType.ToGround
                    };

                    if (value)
                    {
                        _visits.BatchAdd(visit);
                    }
                    else
                    {
                        _visits.BatchRemove(visit);
                    }
                }
            }
        }

        public ICommand CheckClickedCommand { get; }
    }
}
