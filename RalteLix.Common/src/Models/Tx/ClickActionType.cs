namespace RalteLix.Common.Models.Tx
{
    /// <summary>
    /// Two click action kinds with implicit values: AppStore is 0 and WebLink is 1.
    /// </summary>
    public enum ClickActionType
    {
        AppStore,
        WebLink,
    }
}
