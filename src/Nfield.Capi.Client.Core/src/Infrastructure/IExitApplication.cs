/*
 * A single call that finishes the application.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface IExitApplication
    {
        void Finish();
    }
}
