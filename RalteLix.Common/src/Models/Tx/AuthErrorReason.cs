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

        /// <summary>
        /// Other names the app uses for the reasons above; each has the value of the reason it
        /// repeats, so every caller reads the same codes.
        /// </summary>
        NoError = None,

        Success = None,

        SUCCESS = None,

        TelephoneNumberInUse = TelephoneInUse,

        TelephoneNumberNotFound = IncorrectTelephone,

        NotFound = IncorrectEmail,

        InvalidTelephoneNumber = InvalidTelephone,

        WrongFormat = InvalidEmail,

        ERROR_BAD_EMAIL = InvalidEmail,

        ERROR_RESERVED_USERNAME = EmailInUse,
    }
}
