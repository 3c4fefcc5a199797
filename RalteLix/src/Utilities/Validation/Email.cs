/*
 * Treats an address as valid when MailAddress can parse it. Only FormatException is caught, so any
 * other exception from the constructor reaches the caller.
 */
using System;
using System.Net.Mail;

namespace RalteLix.Utilities.Validation
{
    public static class Email
    {
        public static bool IsValid(string emailaddress)
        {
            try
            {
                MailAddress m = new MailAddress(emailaddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
