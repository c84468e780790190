using Nfield.Capi.Client.Maui.ViewModels;
using Microsoft.Maui.Dispatching;
using Serilog;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeRia.DependencyInjection;
using Command = Microsoft.Maui.Controls.Command;

namespace Nfield.Capi.Client.Maui
{
    // ReSharper disable once UnusedMember.Global because the class is used with the dependecy injection

    /// <inheritdoc />
    [Binding(typeof(ICommandFactory), Behavior = BindingBehavior.Singleton)]
    public class CommandFactory : ICommandFactory
    {
        private readonly ILogger Logger;

        internal const string BusyMessage = "But it's busy.";
        internal const string RunningMessage = "Running {0} command.";
        internal const string EndMessage = "End of {0} command.";

        /// <summary>
        /// Initialize a new instance of the <see cref="CommandFactory" /> class
        /// </summary>
        /// <param name="logger">Logger</param>
        public CommandFactory(ILogger logger)
        {
            Logger = logger;
        }

        /// <inheritdoc />
        public ICommand Create<TP>(IBusiable busiable, string name, Action<TP> action, bool showBusy)
            where TP : class
        {
            // An argument that is not a TP reaches the action as null instead of throwing.
            return Create(busiable, name, (o) => action(o as TP), showBusy);
        }

        /// <inheritdoc />
        public ICommand Create(IBusiable busiable, string name, Action<object> action)
        {
            return Create(busiable, name, action, false);
        }

        /// <inheritdoc />
        public ICommand Create(IBusiable busiable, string name, Action<object> action, bool showBusy)
        {
            // The busy flag works as a re-entrancy guard: while the target is busy, further
            // executions are ignored rather than queued.
            return new Command((o) =>
            {
                if (!PrepareCommandToStart(busiable, name, showBusy))
                {
                    return;
                }

                try
                {
                    action(o);
                }
                finally
                {
                    // The finally block clears the busy flag even when the action throws, so the
                    // screen is never left locked.
                    Logger.Debug(string.Format(CultureInfo.InvariantCulture, EndMessage, name));
                    SetIsBusyValue(false, busiable, showBusy);
                }
            });
        }

        /// <inheritdoc />
        public ICommand Create(string name, Action<object> action)
        {
            // This overload does no busy tracking and no logging, so it can run again while
            // another command is running.
            return new Command((o) =>
            {
                action(o);
            });
        }

        /// <inheritdoc />
        public ICommand Create<TP, TR>(IBusiable busiable, string name, Func<TP, TR> func, Action<TR> callback, bool showBusy, IDispatcher dispatcher)
        {
            return new Command((o) =>
            {
                if (!PrepareCommandToStart(busiable, name, showBusy))
                {
                    return;
                }
                // The work runs on the thread pool. Busy is cleared in the continuation, not here,
                // so the screen stays busy until the callback has been dispatched.
                Task.Run(
                    () =>
                    {
                        // On failure, busy is cleared here and the exception faults the task. The
                        // continuation then skips the callback.
                        try
                        {
                            return func((TP)o);
                        }
                        catch
                        {
                            // On exception really restore IsBusy state
                            SetIsBusyValue(false, busiable, showBusy);
                            throw;
                        }
                    })
                    .ContinueWith((prevTask) => { ContinueWithPreviousTask(busiable, name, prevTask, callback, dispatcher); }, TaskScheduler.Default);
            });
        }

        /// <inheritdoc />
        public ICommand Create<TR>(IBusiable busiable, string name, Func<TR> func, Action<TR> callback, bool showBusy, IDispatcher dispatcher)
        {
            return new Command((o) =>
            {
                if (!PrepareCommandToStart(busiable, name, showBusy))
                {
                    return;
                }
                Task.Run(
                    () =>
                    {
                        try
                        {
                            return func();
                        }
                        catch
                        {
                            // On exception really restore IsBusy state
                            SetIsBusyValue(false, busiable, showBusy);
                            throw;
                        }
                    })
                    .ContinueWith((prevTask) => { ContinueWithPreviousTask(busiable, name, prevTask, callback, dispatcher); }, TaskScheduler.Default);
            });
        }

        /// <inheritdoc />
        public Action Create(IBusiable busiable, string name, Action action, bool showBusy)
        {
            return () =>
            {
                if (!PrepareCommandToStart(busiable, name, showBusy))
                {
                    return;
                }

                try
                {
                    action();
                }
                finally
                {
                    Logger.Debug(string.Format(CultureInfo.InvariantCulture, EndMessage, name));
                    SetIsBusyValue(false, busiable, showBusy);
                }
            };
        }

        /// <inheritdoc />
        public ICommand CreateAsync<TR>(IBusiable busiable, string name, Func<Task<TR>> func, Action<TR> callback, bool showBusy, IDispatcher dispatcher)
        {
            // The command argument is ignored; object only fills the TP slot so the parameterised
            // overload can be reused.
            return CreateAsync<object, TR>(busiable, name, async (obj) => await func().ConfigureAwait(false), callback, showBusy, dispatcher);
        }

        /// <inheritdoc />
        public ICommand CreateAsync<TP, TR>(IBusiable busiable, string name, Func<TP, Task<TR>> func, Action<TR> callback, bool showBusy, IDispatcher dispatcher)
        {
            return new Command((o) =>
            {
                if (!PrepareCommandToStart(busiable, name, showBusy))
                {
                    return;
                }
                Task.Run(
                    async () =>
                    {
                        try
                        {
                            // A command argument that is not a TP throws InvalidCastException.
                            // That is caught below, so busy is still cleared.
                            return await func((TP)o).ConfigureAwait(false);
                        }
                        catch
                        {
                            // On exception really restore IsBusy state
                            SetIsBusyValue(false, busiable, showBusy);
                            throw;
                        }
                    })
                    .ContinueWith((prevTask) => { ContinueWithPreviousTask(busiable, name, prevTask, callback, dispatcher); }, TaskScheduler.Default);
            });
        }

        /// <inheritdoc />
        public ICommand CreateAsync<TP, TR>(IBusiable busiable, string name, Func<TP, Task<TR>> func, Func<TR, Task> callback, bool showBusy, IDispatcher dispatcher)
        {
            return new Command((o) =>
            {
                if (!PrepareCommandToStart(busiable, name, showBusy))
                {
                    return;
                }
                Task.Run(
                    async () =>
                    {
                        try
                        {
                            return await func((TP)o).ConfigureAwait(false);
                        }
                        catch
                        {
                            // On exception really restore IsBusy state
                            SetIsBusyValue(false, busiable, showBusy);
                            throw;
                        }
                    })
                    .ContinueWith(async (prevTask) => { await ContinueWithPreviousTask(busiable, name, prevTask, callback, dispatcher).ConfigureAwait(false); }, TaskScheduler.Default);
            });
        }

        /// <summary>
        /// Continue with previous task.
        /// </summary>
        /// <typeparam name="TR">Return type</typeparam>
        /// <param name="busiable">ViewModel which is busy during the action.</param>
        /// <param name="name">Name of the action</param>
        /// <param name="prevTask">Task that execute function.</param>
        /// <param name="callback">A call back asynchronous function that is excuted after the function.</param>
        /// <param name="dispatcher">The UI dispatcher</param>
        /// <returns>An asynchronous action object that can be executed.</returns>
        private async Task ContinueWithPreviousTask<TR>(IBusiable busiable, string name, Task<TR> prevTask, Func<TR, Task> callback, IDispatcher dispatcher)
        {
            // With no callback, busy is cleared and this returns before the finally block.
            if (callback == null)
            {
                SetIsBusyValue(false, busiable, false);
                return;
            }

            Logger.Debug("Running " + name + " callback.");
            try
            {
                // A faulted task skips the callback; busy was already cleared by the catch in the
                // work lambda.
                if (!prevTask.IsFaulted)
                {
                    if (dispatcher != null)
                    {
                        // Busy is cleared before the callback is queued, so a command the callback
                        // starts on the UI thread (a retry on the server) is not refused as busy.
                        SetIsBusyValue(false, busiable, false);
                        dispatcher.Dispatch(async () => await callback(prevTask.Result).ConfigureAwait(true));
                    }
                    else
                    {
                        await callback(prevTask.Result).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                Logger.Debug(string.Format(CultureInfo.InvariantCulture, EndMessage, name));
                // On exception really restore IsBusy state
                SetIsBusyValue(false, busiable, false); 
            }
        }

        /// <summary>
        /// Action with previous task.
        /// </summary>
        /// <typeparam name="TR">Return type</typeparam>
        /// <param name="busiable">ViewModel which is busy during the action.</param>
        /// <param name="name">Name of the action</param>
        /// <param name="prevTask">Task that execute function.</param>
        /// <param name="callback">An action that is excuted after the function.</param>
        /// <param name="dispatcher">The UI dispatcher</param>
        private void ContinueWithPreviousTask<TR>(IBusiable busiable, string name, Task<TR> prevTask, Action<TR> callback, IDispatcher dispatcher)
        {
            if (callback == null)
            {
                SetIsBusyValue(false, busiable, false);
                return;
            }

            Logger.Debug("Running " + name + " callback.");
            try
            {
                // Reading Result on a task that is not faulted does not block, because the
                // continuation only runs after the task completes.
                if (!prevTask.IsFaulted)
                {
                    if (dispatcher != null)
                    {
                        SetIsBusyValue(false, busiable, false);
                        dispatcher.Dispatch(() => callback(prevTask.Result));
                    }
                    else
                    {
                        callback(prevTask.Result);
                    }
                }
            }
            finally
            {
                Logger.Debug(string.Format(CultureInfo.InvariantCulture, EndMessage, name));
                // On exception really restore IsBusy state
                SetIsBusyValue(false, busiable, false); 
            }
        }

        /// <summary>
        /// Set the value of IsBusy and ShowBusy of a IBusiable object.
        /// </summary>
        /// <param name="isBusy">A boolean value to set IsBusy to..</param>
        /// <param name="busiable">Busiable object that should be marked as busy.</param>
        private static void SetIsBusyValue(bool isBusy, IBusiable busiable, bool showBusy)
        {
            // ShowBusy is only ever true while IsBusy is true; clearing busy always hides the
            // indicator too.
            if (isBusy)
            {
                busiable.IsBusy = true;
                busiable.ShowBusy = showBusy;
            }
            else
            {
                busiable.IsBusy = false;
                busiable.ShowBusy = false;
            }
        }

        /// <summary>
        /// Prepare the command to start. Check whether the command can be executed, sets relevant values and logs a debug messages about it.
        /// </summary>
        /// <param name="busiable">Busiable object that should be marked as busy.</param>
        /// <param name="name">Name of the action</param>
        /// <param name="showBusy">A flag indicating whether the busyness should be showed.</param>
        /// <returns>Boolean value indicating that the command can be executed.</returns>
        private bool PrepareCommandToStart(IBusiable busiable, string name, bool showBusy)
        {
            Logger.Debug(string.Format(CultureInfo.InvariantCulture, RunningMessage, name));

            // Checking and setting IsBusy is not atomic, so it relies on commands starting on a
            // single UI thread.
            if (busiable.IsBusy)
            {
                Logger.Debug(BusyMessage);
                return false;
            }

            SetIsBusyValue(true, busiable, showBusy);
            return true;
        }
    }
}
