/*
 * Recycles logs and error logs and switches the log directory per domain.
 */
namespace Nfield.Capi.Client.Core.Logging
{
    public interface ILogRecycler
    {
        void Recycle();
        void RecycleUnexpectedErrors();
        void ChangeLogDirectory( string domainId, bool moveFiles );
    }
}
