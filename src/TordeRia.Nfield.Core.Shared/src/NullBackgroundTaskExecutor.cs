/*
 * Registers, through the Binding attribute, a global IBackgroundTaskExecutor whose two
 * ExecuteInBackground overloads both throw InvalidOperationException instead of running work.
 */
#region Using Directives
using System;
using System.Threading.Tasks;
using TordeRia.DependencyInjection;
#endregion

namespace TordeRia.Nfield
{
  /// <summary>
  /// Executes background tasks.
  /// </summary>
  [Binding(typeof(IBackgroundTaskExecutor), Scope = BindingScopes.Global)]
  internal class NullBackgroundTaskExecutor : MarshalByRefObject, IBackgroundTaskExecutor
  {
    #region Methods

    public void ExecuteInBackground(Func<Task> task)
    {
      // Throws before the delegate is touched, so the task is never started, even when it is null.
      throw new InvalidOperationException("You can not call background task from a task executor.");
    }

    public void ExecuteInBackground(Action action)
    {
      throw new InvalidOperationException("You can not call background task from a task executor.");
    }

    #endregion
  }
}
