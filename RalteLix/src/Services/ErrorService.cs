/*
 * Shows both errors and confirmations as toasts through the Acr.UserDialogs singleton;
 * RaiseSuccess passes the message with a duration of delaySeconds seconds, one second by default.
 */
using Acr.UserDialogs;
using RalteLix.Common.Communication;
using System;

namespace RalteLix.Services
{
    /// <summary>
    /// Shows errors and confirmations as toasts.
    /// </summary>
    public class ErrorService : IErrorService
    {
        public void RaiseError(string message)
        {
            UserDialogs.Instance.Toast(message);
        }

        public void RaiseSuccess(string message, string actionText = null, Action clickAction = null, int delaySeconds = 1)
        {
            UserDialogs.Instance.Toast(message, TimeSpan.FromSeconds(delaySeconds));
        }
    }
}
