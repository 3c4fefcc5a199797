namespace RalteLix.Common.Models.Tx
{
    /// <summary>
    /// The region scopes, with values that rise by ten from Country to Continent to World.
    /// </summary>
    public enum RegionType
    {
        Country = 10,
        Continent = 20,
        World = 30
    }
}
