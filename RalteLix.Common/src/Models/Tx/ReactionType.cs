/*
 * String values for the two reaction kinds, Liked and Commented.
 */
namespace RalteLix.Common.Models.Tx
{
    public static class ReactionType
    {
        public static string Liked = "Liked";
        public static string Commented =  "Commented";
    }
}
