namespace RalteLix.Common.Models.Tx
{
    public enum DistanceTypeEnum
    {
        /// <summary>
        /// Imperial is zero, so an unset value defaults to imperial units.
        /// </summary>
        Metric = 1,
        Imperial = 0,
    }
}
