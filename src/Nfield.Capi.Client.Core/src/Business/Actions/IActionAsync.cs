/*
 * Contract for an operation that takes no parameters, runs asynchronously and returns a Task.
 */
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Business.Actions
{
    public interface IActionAsync
    {
        Task ExecuteAsync();
    }
}
