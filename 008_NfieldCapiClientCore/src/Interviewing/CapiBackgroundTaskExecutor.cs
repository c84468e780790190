/*
 * Singleton binding of the engine's background-task executor that refuses all work. Both overloads
 * throw InvalidOperationException at once, so any engine path that schedules background work fails
 * at the call instead of running later.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine;

    [Binding(typeof(IBackgroundTaskExecutor), Behavior = BindingBehavior.Singleton)]
    class CapiBackgroundTaskExecutor : IBackgroundTaskExecutor
    {
        public void ExecuteInBackground(Func<Task> task)
        {
            throw new InvalidOperationException("You can not call background task from a capi client.");
        }

        public void ExecuteInBackground(Action action)
        {
            throw new InvalidOperationException("You can not call background task from a capi client.");
        }
    }
}
