namespace RalteLix.Messages
{
    public enum RefreshVisitsScope
    {
        /// <summary>
        /// Saved visits changed; listeners read the visits again.
        /// </summary>
        All,

        /// <summary>
        /// Only the pending batch of changes moved; listeners re-check whether they have unsaved
        /// changes.
        /// </summary>
        Batch,
    }
}
