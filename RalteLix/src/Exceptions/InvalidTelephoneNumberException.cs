using System;

namespace RalteLix.Exceptions
{
    /// <summary>
    /// A telephone number that cannot be read as a number of the chosen region.
    /// </summary>
    public class InvalidTelephoneNumberException : Exception
    {
    }
}
