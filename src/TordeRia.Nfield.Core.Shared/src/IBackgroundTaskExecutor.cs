/*
 * Contract for running work in the background, given either an async delegate that returns a Task
 * or a plain action.
 */
using System;
using System.Threading.Tasks;

namespace TordeRia.Nfield
{
    public interface IBackgroundTaskExecutor
    {
        void ExecuteInBackground(Func<Task> task);
        void ExecuteInBackground(Action action);
    }
}
