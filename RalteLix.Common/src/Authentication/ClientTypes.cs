namespace RalteLix.Common.Authentication
{
    /// <summary>
    /// Lists the client kinds, numbered 1 to 4; no member has the default value 0.
    /// </summary>
    public enum ClientTypes
    {
        Android = 1,
        iOS = 2,
        Website = 3,
        Admin = 4,
    }
}
