namespace RalteLix.ViewModels.Onboarding
{
    /// <summary>
    /// How a sign-in or contact change code reaches the user. Passed to the verify pages as the
    /// "type" navigation parameter.
    /// </summary>
    public enum LoginVerificationType
    {
        Sms,
        Email,
    }
}
