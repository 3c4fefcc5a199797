namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// The kind of a feed item, read from its verb.
    /// </summary>
    public enum FeedItemType
    {
        StatusUpdate,
        Visited,
        Joined,
        Match,
        Advert,
        Feedback,
        Donate,
    }
}
