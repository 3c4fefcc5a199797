/*
 * A visit by a user to a ground on a date; GetUserId returns -1 when User is null instead of
 * throwing.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class Visit : IUserCentricEntity
    {
        public Guid Id { get; set; }

        public Ground Ground { get; set; }

        public User User { get; set; }

        public DateTime Date { get; set; }

        public int VisitType { get; set; }

        public string ActivityId { get; set; }

        public int GetUserId()
        {
            return this.User == null ? -1 : this.User.GetUserId();
        }
    }
}
