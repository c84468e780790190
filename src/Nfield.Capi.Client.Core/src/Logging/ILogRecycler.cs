/*
 * Recycles logs and switches the log directory to a domain id, optionally moving the existing
 * files.
 */
namespace Nfield.Capi.Client.Core.Logging
{
    public interface ILogRecycler
    {
        void Recycle();

        void RecycleUnexpectedErrors();

        void ChangeLogDirectory(string domainId, bool moveFiles);
    }
}
