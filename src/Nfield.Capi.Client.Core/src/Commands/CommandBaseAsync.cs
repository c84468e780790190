/*
 * Asynchronous form of the command contract: ExecuteAsync also takes a cancellation token, and the
 * outcome arrives through onComplete because the returned Task has no value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Commands
{
    public abstract class CommandBaseAsync
    {
        public abstract Type ParameterType { get; }

        public abstract Task ExecuteAsync(CommandParameterBase parameter, Action<CommandResult> onComplete, CancellationToken cancellationToken);
    }
}
