/*
 * Declares the synchronous command contract: a command reports the parameter type it wants and
 * delivers its outcome through the onComplete callback.
 */
using System;
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Commands
{
    public abstract class CommandBase
    {
        public abstract Type ParameterType { get; }

        public abstract void Execute(CommandParameterBase parameter, Action<CommandResult> onComplete);
    }
}
