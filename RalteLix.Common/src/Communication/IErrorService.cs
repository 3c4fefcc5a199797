namespace RalteLix.Common.Communication
{
    using System;

    /// <summary>
    /// Shows an error or success message; a success message may carry action text, a click callback
    /// and a delay of one second by default.
    /// </summary>
    public interface IErrorService
    {
        void RaiseError(string message);

        void RaiseSuccess(
            string message,
            string actionText = null,
            Action clickAction = null,
            int delaySeconds = 1);
    }
}
