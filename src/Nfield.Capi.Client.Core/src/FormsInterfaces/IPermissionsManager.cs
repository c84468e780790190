/*
 * Asynchronously shows the permission request dialogs and checks whether every permission is
 * granted.
 */
namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    using System.Threading.Tasks;

    public interface IPermissionsManager
    {
        Task<bool> ShowRequestPermissionsDialogs();

        Task<bool> HasAllPermissionsGranted();
    }
}
