/*
 * Creates an IQuotaLoader, taking no arguments.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface IQuotaLoaderFactory
    {
        IQuotaLoader Create();
    }
}
