namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// What a photo tile shows.
    /// </summary>
    public enum PhotoPlaceholderType
    {
        /// <summary>
        /// The tile that adds a photo.
        /// </summary>
        Add,

        /// <summary>
        /// A photo.
        /// </summary>
        Display,

        /// <summary>
        /// The last tile of a strip that has more photos than tiles.
        /// </summary>
        ShowMore,

        /// <summary>
        /// A filler tile with no photo.
        /// </summary>
        Empty,

        /// <summary>
        /// The name the template selector uses for a tile with a photo.
        /// </summary>
        Show = Display,
    }
}
