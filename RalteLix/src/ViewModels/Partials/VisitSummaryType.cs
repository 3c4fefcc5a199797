namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// Values of a visit's VisitType code.
    /// </summary>
    public enum VisitSummaryType
    {
        /// <summary>
        /// Went to a match at the ground.
        /// </summary>
        ToGround = 1,
    }
}
