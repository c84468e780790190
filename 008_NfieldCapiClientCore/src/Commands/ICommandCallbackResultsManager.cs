/*
 * Queues callback message strings and hands them back through a dequeue result.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICommandCallbackResultsManager
    {
        void EnqueueCallback(string callbackMessage);

        CommandCallbackDequeueResult DequeueCallback();
    }
}
