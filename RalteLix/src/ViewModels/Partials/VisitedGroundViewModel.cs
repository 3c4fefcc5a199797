/*
 * Represents one ground in a checklist where the user ticks the grounds visited for a match. Each
 * tick change, unless SuppressMessages is set, becomes a VisitCompact handed to the visits service
 * as a batched add or remove. The row starts ticked when a match visit id was given, and
 * CheckClicked ignores rows that have matches. ToVisitCompact is public and can also build a
 * tour-visit record for the same ground.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// One ground row with a "visited for a match" tick. Ticking or unticking puts the ground
    /// visit into the visits service's batch, unless SuppressMessages is set while the row is
    /// filled from saved visits.
    /// </summary>
    public class VisitedGroundViewModel : BindableBase
    {
        private readonly INavigationService _navigationService;
        private readonly IVisitsService _visits;
        private readonly int _userId;
        private readonly Guid? _tourVisitId;

        public VisitedGroundViewModel(INavigationService navigationService,
                                      IVisitsService visits,
                                      int userId,
                                      Ground ground,
                                      Guid? matchVisitId,
                                      Guid? tourVisitId,
                                      bool hasMatches)
        {
            _navigationService = navigationService;
            _visits = visits;
            _userId = userId;
            _tourVisitId = tourVisitId;

            GroundCode = ground.Id;
            GroundName = ground.Name;
            MatchVisitId = matchVisitId;
            // Written to the field, not the property, so the starting state never reaches the
            // batch.
            _visitedMatch = matchVisitId != null;
            HasMatches = hasMatches;

            GroundClickedCommand = new AsyncCommand(GroundClicked);
            CheckClickedCommand = new AsyncCommand(CheckClicked);
        }

        private async Task GroundClicked()
        {
            var p = new NavigationParameters();
            p.Add("groundId", GroundCode);
            await _navigationService.NavigateAsync("GroundOverviewPage", p);
        }

        /// <summary>
        /// A ground with matches recorded at it stays ticked.
        /// </summary>
        private Task CheckClicked()
        {
            if (!HasMatches)
            {
                // Goes through the property setter, so the change reaches the batch.
                VisitedMatch = !VisitedMatch;
            }

            return Task.CompletedTask;
        }

        public int GroundCode { get; }

        public string GroundName { get; }

        /// <summary>
        /// Read only in the VisitedMatch setter; a change made while it is true is stored and shown
        /// but never batched.
        /// </summary>
        public bool SuppressMessages { get; set; }

        public Guid? MatchVisitId { get; set; }

        private bool _hasMatches;
        public bool HasMatches
        {
            get => _hasMatches;
            set => SetProperty(ref _hasMatches, value);
        }

        private bool _visitedMatch;
        public bool VisitedMatch
        {
            get => _visitedMatch;
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same state
                // twice batches nothing.
                if (SetProperty(ref _visitedMatch, value) && !SuppressMessages)
                {
                    if (value)
                    {
                        _visits.BatchAdd(ToVisitCompact((int)VisitSummaryType.ToGround));
                    }
                    else
                    {
                        // A row ticked in this session without a saved id sends Guid.Empty as its
                        // id here.
                        _visits.BatchRemove(ToVisitCompact((int)VisitSummaryType.ToGround));
                    }
                }
            }
        }

        /// <summary>
        /// Hashes on the ground id, like the saved visits it is matched against.
        /// </summary>
        public VisitCompact ToVisitCompact(int visitType)
        {
            // Any type other than ToGround takes the tour visit id. Example: ToGround with
            // MatchVisitId null gives Id Guid.Empty.
            var visitId = visitType == (int)VisitSummaryType.ToGround ? MatchVisitId : _tourVisitId;
            // Date is the moment of this call, not the date of the visit.
            return new VisitCompact
            {
                Id = visitId ?? Guid.Empty,
                GroundId = GroundCode,
                UserId = _userId,
                Date = DateTime.UtcNow,
                VisitType = visitType
            };
        }

        public ICommand GroundClickedCommand { get; }

        public ICommand CheckClickedCommand { get; }
    }
}
