/*
 * Removes media file signature files in one parameterless call.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IRemoveMediaFileSignaturesHelper
    {
        void RemoveSignatureFiles();
    }
}
