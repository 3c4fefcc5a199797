/*
 * A season identified by its start and end years.
 */
namespace RalteLix.Common.Models.Tx
{
    public class Season
    {
        public int StartYear { get; set; }
        
        public int EndYear { get; set; }
    }
}
