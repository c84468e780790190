/*
 * Base for asynchronous commands that take no input: it declares no parameter type, ignores the
 * incoming parameter, and awaits the subclass overload with the callback and token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Commands
{
    public abstract class CommandWithoutParametersBaseAsync : CommandBaseAsync
    {
        protected abstract Task ExecuteAsync(Action<CommandResult> onComplete, CancellationToken cancellationToken);

        public sealed override Type ParameterType
        {
            get
            {
                // Null makes CommandProcessor skip JSON deserialization for these commands, even
                // when a parameter string is supplied.
                return null;
            }
        }

        public sealed override async Task ExecuteAsync(CommandParameterBase parameter, Action<CommandResult> onComplete, CancellationToken cancellationToken)
        {
            // The parameter is discarded unchecked, so a null or any other parameter object is
            // accepted.
            Unused.Parameter(parameter);
            await ExecuteAsync(onComplete, cancellationToken).ConfigureAwait(false);
        }
    }
}
