/*
 * Base for synchronous commands that take no input: it declares no parameter type and forwards
 * only onComplete to the subclass.
 */
using System;

using TordeRia;

using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Commands
{
    public abstract class CommandWithoutParametersBase : CommandBase
    {
        protected abstract void Execute(Action<CommandResult> onComplete);

        public sealed override Type ParameterType
        {
            // Returning null makes CommandProcessor skip deserialization, so the parameter handed
            // to Execute is null.
            get { return null; }
        }

        public sealed override void Execute(CommandParameterBase parameter, Action<CommandResult> onComplete)
        {
            // Whatever parameter arrives is ignored instead of validated, so these commands accept
            // null.
            Unused.Parameter(parameter);
            Execute(onComplete);
        }
    }
}
