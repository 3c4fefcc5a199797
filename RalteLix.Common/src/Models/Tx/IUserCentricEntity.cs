namespace RalteLix.Common.Models.Tx
{
    /// <summary>
    /// Implemented by types that can return the id of the user they belong to.
    /// </summary>
    public interface IUserCentricEntity
    {
        int GetUserId();
    }
}
