/*
 * Requests or checks the location-when-in-use, camera and microphone permissions through the MAUI
 * Permissions API, and reports true only when all three are granted.
 */
using System.Runtime.Versioning;

namespace Nfield.Capi.Client.Maui.App.Platforms.Android;

[SupportedOSPlatform("android21.0")]
public class PermissionsManager : Nfield.Capi.Client.Core.FormsInterfaces.IPermissionsManager
{
    private IReadOnlyList<Permissions.BasePermission> _permissions;
    public PermissionsManager()
    {
        _permissions = new List<Permissions.BasePermission>
        {
            new Permissions.LocationWhenInUse(),
            new Permissions.Camera(),
            new Permissions.Microphone()
        };
    }

    /// <summary>
    /// Prompts for every permission in list order, even after a refusal, so each dialog is still
    /// shown; returns false if any status is not Granted.
    /// </summary>
    public async Task<bool> ShowRequestPermissionsDialogs()
    {
        bool granted = true;
        foreach (var permission in _permissions)
        {
            // ConfigureAwait(true) resumes on the caller's captured context between requests.
            var status = await permission.RequestAsync().ConfigureAwait(true);
            if (status != PermissionStatus.Granted)
            {
                granted = false;
            }

        }

        return granted;
    }

    /// <summary>
    /// Unlike the request method, this stops at the first permission that is not granted, since one
    /// miss already decides the result.
    /// </summary>
    public async Task<bool> HasAllPermissionsGranted()
    {
        bool granted = true;
        foreach (var permission in _permissions)
        {
            var status = await permission.CheckStatusAsync().ConfigureAwait(true);
            if (status != PermissionStatus.Granted)
            {
                granted = false;
                break;
            }

        }

        return granted;
    }

}
