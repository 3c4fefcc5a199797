// Stand-in for Xamarin.Essentials' Permissions: every permission is granted, except those whose class names RALTELIX_DENY lists (comma-separated).
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public PermissionStatus Status
            {
                get
                {
                    var deny = Environment.GetEnvironmentVariable("RALTELIX_DENY") ?? string.Empty;
                    var name = GetType().Name;
                    return deny.Split(',').Any(d => string.Equals(d.Trim(), name, StringComparison.OrdinalIgnoreCase))
                        ? PermissionStatus.Denied
                        : PermissionStatus.Granted;
                }
            }
        }

        public class ContactsRead : BasePermission { }

        public class LocationWhenInUse : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(new TPermission().Status);

        // No prompt is shown: the answer is the same as the check.
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(new TPermission().Status);

        // Nothing has been asked before on this device, so no rationale is due.
        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() => false;
    }
}
