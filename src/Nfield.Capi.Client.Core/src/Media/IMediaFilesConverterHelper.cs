/*
 * Migrates captured media files that are not yet encrypted.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IMediaFilesConverterHelper
    {
        void MigrateUnencryptedCapturedMediaFiles();
    }
}
