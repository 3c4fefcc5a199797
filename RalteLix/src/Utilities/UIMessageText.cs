/*
 * Holds user-facing message text, here a prompt about camera and gallery permissions.
 */
namespace RalteLix.Utilities
{
    public static class UIMessageText
    {
        public static string PermissionsInSettings = "Please update the permissions in your phone settings to allow camera and/or gallery access";
    }
}
