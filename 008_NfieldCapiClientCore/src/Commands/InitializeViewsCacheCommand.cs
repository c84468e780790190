/*
 * Asks the cmdlet invoker to initialize the interviews cache. Execute passes onComplete only to
 * Unused.Parameter and never invokes it, so this command reports no CommandResult.
 */
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using TordeRia;
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("InitializeViewsCache")]
    public class InitializeViewsCacheCommand : CommandWithoutParametersBase 
    {
        private readonly ICmdletInvoker _cmdletInvoker;

        public InitializeViewsCacheCommand(ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            _cmdletInvoker = cmdletInvoker;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Unused.Parameter(onComplete);
            _cmdletInvoker.InitializeInterviewsCache();
        }
    }
}
