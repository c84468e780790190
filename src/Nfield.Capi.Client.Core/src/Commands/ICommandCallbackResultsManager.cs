/*
 * Queues callback message strings and dequeues them as a result object.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICommandCallbackResultsManager
    {
        void EnqueueCallback(string callbackMessage);
        CommandCallbackDequeueResult DequeueCallback();
    }
}
