/*
 * Declares two ways to hand work to an executor: a Task-returning delegate or a plain action.
 */
using System;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine
{
    public interface IBackgroundTaskExecutor
    {
        void ExecuteInBackground(Func<Task> task);

        void ExecuteInBackground(Action action);
    }
}
