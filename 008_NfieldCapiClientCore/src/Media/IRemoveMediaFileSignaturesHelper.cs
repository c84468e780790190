/*
 * Contract with a single void call that removes media signature files.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IRemoveMediaFileSignaturesHelper
    {
        void RemoveSignatureFiles();
    }
}
