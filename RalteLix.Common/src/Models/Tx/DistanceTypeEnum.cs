namespace RalteLix.Common.Models.Tx
{
    public enum DistanceTypeEnum
    {
        /// <summary>
        /// Imperial is zero, so an unset value defaults to imperial units.
        /// </summary>
        Metric = 1,
        Imperial = 0,

        /// <summary>
        /// Other names the app uses for the two values above.
        /// </summary>
        Miles = Imperial,
        Kilometers = Metric,
        Kilometer = Metric,
    }
}
