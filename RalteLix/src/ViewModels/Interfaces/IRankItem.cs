namespace RalteLix.ViewModels.Interfaces
{
    /// <summary>
    /// Marks a row of a ranking list: a ranked friend or a separator.
    /// </summary>
    public interface IRankItem
    {
    }
}
