namespace RalteLix.Common.Communication
{
    using System;

    public interface IErrorService
    {
        void RaiseError(string message);

        /// <summary>
        /// Success messages may offer an action; delaySeconds defaults to one second.
        /// </summary>
        void RaiseSuccess(
            string message,
            string actionText,
            Action clickAction,
            int delaySeconds = 1);
    }
}
