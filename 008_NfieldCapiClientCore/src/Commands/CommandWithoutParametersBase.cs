/*
 * Base for commands that take no parameters. ParameterType is null, so CommandProcessor never
 * deserializes parameter text for these commands. Execute drops whatever parameter arrives and
 * forwards only the completion callback.
 */
using System;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    public abstract class CommandWithoutParametersBase : CommandBase
    {
        public sealed override Type ParameterType
        {
            get { return null; }
        }

        public sealed override void Execute(CommandParameters.CommandParameterBase parameter, Action<CommandResult> onComplete)
        {
            Unused.Parameter(parameter);
            Execute(onComplete);
        }

        protected abstract void Execute(Action<CommandResult> onComplete);
    }
}
