/*
 * A selectable region with a name, code, telephone prefix and flag image URI.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class UserRegion
    {
        public String Name { get; set; }

        public String Code { get; set; }

        public String PhonePrefix { get; set;}

        public string FlagUri { get; set; }
    }
}
