/*
 * Declares factory methods that wrap actions, synchronous functions and asynchronous functions
 * into ICommand objects, or into a plain Action, under a name. Most overloads take an IBusiable
 * and a showBusy flag. Overloads that take a function also take a callback typed to that
 * function's result, plus an IDispatcher.
 */
using System.Windows.Input;
using Microsoft.Maui.Dispatching;
using Newtonsoft.Json;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.Views;

namespace Nfield.Capi.Client.Maui;

public interface ICommandFactory
{
    ICommand Create(IBusiable busiable, string name, Action<object> action);
    ICommand Create(IBusiable busiable, string name, Action<object> action, bool showBusy);
    /// <summary>
    /// The class constraint limits the command parameter type to reference types.
    /// </summary>
    ICommand Create<TP>(IBusiable busiable, string name, Action<TP> action, bool showBusy) where TP : class;
    ICommand Create(string name, Action<object> action);
    ICommand Create<TP, TR>(IBusiable busiable, string name, Func<TP, TR> func, Action<TR> callback, bool showBusy,
        IDispatcher dispatcher);

    ICommand Create<TR>(IBusiable busiable, string name, Func<TR> func, Action<TR> callback, bool showBusy,
        IDispatcher dispatcher);

    /// <summary>
    /// Returns an Action rather than an ICommand, for callers that invoke it directly.
    /// </summary>
    Action Create(IBusiable busiable, string name, Action action, bool showBusy);

    /// <summary>
    /// These two overloads differ only in the callback: an awaitable Func&lt;TR, Task&gt; here, and
    /// a synchronous Action&lt;TR&gt; in the next one.
    /// </summary>
    ICommand CreateAsync<TP, TR>(IBusiable busiable, string name, Func<TP, Task<TR>> func, Func<TR, Task> callback,
        bool showBusy, IDispatcher dispatcher);

    ICommand CreateAsync<TP, TR>(IBusiable busiable, string name, Func<TP, Task<TR>> func, Action<TR> callback,
        bool showBusy, IDispatcher dispatcher);

    ICommand CreateAsync<TR>(IBusiable busiable, string name, Func<Task<TR>> func, Action<TR> callback, bool showBusy,
        IDispatcher dispatcher);
}
