// Stand-in for Plugin.Permissions: the user grants what the app asks for; until asked, a permission is denied.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Location,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        readonly HashSet<Permission> _granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_granted)
                return Task.FromResult(_granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        // The user never refused, so no rationale is due.
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            lock (_granted)
                foreach (var permission in permissions)
                {
                    // Each permission is granted at once with no prompt, while Plugin.Permissions
                    // asks the user, who may refuse.
                    _granted.Add(permission);
                    results[permission] = PermissionStatus.Granted;
                }
            return Task.FromResult(results);
        }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }
}
