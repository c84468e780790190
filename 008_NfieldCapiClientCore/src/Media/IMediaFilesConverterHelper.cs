/*
 * Contract for a parameterless migration of unencrypted captured media files.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IMediaFilesConverterHelper
    {
        void MigrateUnencryptedCapturedMediaFiles();
    }
}
