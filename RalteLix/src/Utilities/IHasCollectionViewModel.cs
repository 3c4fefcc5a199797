namespace RalteLix.Utilities
{
    /// <summary>
    /// A view model that is handed its page when it becomes the page's binding context.
    /// </summary>
    public interface IHasCollectionViewModel
    {
        IHasCollectionView View { get; set; }
    }
}
