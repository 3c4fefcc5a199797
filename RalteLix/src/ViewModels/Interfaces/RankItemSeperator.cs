/*
 * An IRankItem with no members, told apart from other items only by its type.
 */
namespace RalteLix.ViewModels.Interfaces
{
    public class RankItemSeperator : IRankItem
    {

    }
}
