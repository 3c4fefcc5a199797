namespace RalteLix.Common.Models.Tx
{
    public enum AuthErrorReason
    {
        /// <summary>
        /// Zero default means a fresh response reports no error unless set.
        /// </summary>
        None = 0,

        TelephoneInUse = 1,

        IncorrectTelephone = 2,

        IncorrectEmail = 3,

        IncorrectAuthCode = 4,

        InvalidTelephone = 5,

        InvalidEmail = 6,

        EmailInUse = 7,

        InvalidName = 8,
    }
}
