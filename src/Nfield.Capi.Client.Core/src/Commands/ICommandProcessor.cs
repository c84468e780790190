/*
 * Processes a command given either its type, with optional string parameters and an optional
 * callback, or its name, with string parameters and a callback id. Each overload returns a
 * CommandResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICommandProcessor
    {
        Task<CommandResult> ProcessCommandAsync(Type commandType, CancellationToken cancellationToken);
        Task<CommandResult> ProcessCommandAsync(Type commandType, string commandParameters, CancellationToken cancellationToken);
        Task<CommandResult> ProcessCommandAsync(Type commandType, string commandParameters, Action<CommandResult> callback, CancellationToken cancellationToken);
        Task<CommandResult> ProcessCommandAsync(string commandName, string commandParameters, string callbackId, CancellationToken cancellationToken);
    }
}
