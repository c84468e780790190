/*
 * Checks and requests the runtime permissions the app needs through the Permissions plugin. A
 * shared static list holds the required set, and the constructor adds storage for OS builds below
 * 33. Both public methods go through GetPermissionsStillNotGranted, which checks each entry's
 * status one at a time. ShowRequestPermissionsDialogs requests only the missing permissions in one
 * batch and reports whether each of them came back granted. HasAllPermissionsGranted only checks
 * and never prompts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.DependencyInjection;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Serilog;

namespace Nfield.Capi.Client.Forms.Core.Permissions
{
    [Binding(typeof(IPermissionsManager), Behavior = BindingBehavior.Singleton)]
    public class PermissionsManager : IPermissionsManager
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Static and mutable, so its contents depend on the OS build seen when the constructor
        /// runs, and every instance reads the same list.
        /// </summary>
        public static readonly IList<Plugin.Permissions.Abstractions.Permission> AppPermissionsRequired =
            new List<Plugin.Permissions.Abstractions.Permission>
            {
                Plugin.Permissions.Abstractions.Permission.Camera,
                Plugin.Permissions.Abstractions.Permission.Location,
                Plugin.Permissions.Abstractions.Permission.Microphone
            };

        public PermissionsManager(ILogger logger, IEnvironmentInfo environmentInfo)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            _logger = logger.ForContext(GetType());

            if (environmentInfo.OsBuildVersion < 33)  // Android 12 and below
            {
                AppPermissionsRequired.Add(Plugin.Permissions.Abstractions.Permission.Storage);
            }
        }

        public async Task<bool> ShowRequestPermissionsDialogs()
        {
            _logger.Debug("Showing Request Permissions Dialogs");
            // Stays true when nothing is missing, so the method then returns true without showing
            // any dialog.
            var allGranted = true;
            var permissionsNotAllowed = await GetPermissionsStillNotGranted().ConfigureAwait(false);

            if (permissionsNotAllowed.Any())
            {
                _logger.Debug($"Some Permissions still not was granted:{permissionsNotAllowed}");
                var result = await CrossPermissions.Current.RequestPermissionsAsync(permissionsNotAllowed.ToArray()).ConfigureAwait(false);
                foreach (var permissionsKeyValuePair in result)
                {
                    // Only results for permissions that were actually requested count. The first
                    // non-granted one makes the result false and stops the loop.
                    if (permissionsNotAllowed.ToList().Contains(permissionsKeyValuePair.Key) &&
                        permissionsKeyValuePair.Value != PermissionStatus.Granted)
                    {
                        _logger.Information("A permission was denied");
                        allGranted = false;
                        break;
                    }
                }
            }

            return allGranted;
        }
      
        public async Task<bool> HasAllPermissionsGranted()
        {
            // True when the list of missing permissions is empty.
            var result = !(await GetPermissionsStillNotGranted().ConfigureAwait(false)).Any();
            _logger.Information($"HasAllPermissionsGranted:{result}");
            return result;
        }

        private static async Task<IEnumerable<Plugin.Permissions.Abstractions.Permission>> GetPermissionsStillNotGranted()
        {
            // Each status check is awaited before the next begins, so checks run in list order and
            // the result keeps that order.
            var requiredNoAllowedPermissions = new List<Plugin.Permissions.Abstractions.Permission>();
            foreach (var per in AppPermissionsRequired)
            {
                var state = await CrossPermissions.Current.CheckPermissionStatusAsync(per).ConfigureAwait(false);
                if (state != PermissionStatus.Granted)
                {
                    requiredNoAllowedPermissions.Add(per);
                }
            }

            return requiredNoAllowedPermissions;
        }
    }
}
