/*
 * Contract for a synchronous operation that takes no parameters and returns nothing.
 */
namespace Nfield.Capi.Client.Core.Business.Actions
{
    public interface IAction
    {
        void Execute();
    }
}
