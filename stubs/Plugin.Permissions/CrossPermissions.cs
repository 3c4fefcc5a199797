// Stand-in for Plugin.Permissions' CrossPermissions: this desktop device has never asked for a permission before, so no rationale is due.
using System;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        LocationWhenInUse
    }

    public interface IPermissions
    {
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static readonly Lazy<IPermissions> current = new Lazy<IPermissions>(() => new DesktopPermissions());

        public static IPermissions Current => current.Value;
    }

    sealed class DesktopPermissions : IPermissions
    {
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
    }
}
