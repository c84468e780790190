/*
 * Base for parameterless cmdlets that return a value, such as the log-size cmdlet returning a
 * long: Execute(object) discards its argument and returns the protected Execute's result.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;

    using TordeRia;
    using TordeRia.Utilities;

    using Nfield.Capi.Client.Core.CmdletParameters;

    public abstract class CmdletWithResultBase<TResult> : ICmdletWithResult<TResult>
    {
        protected abstract TResult Execute();

        public virtual Type ParametersType
        {
            get
            {
                return null;
            }
        }

        public virtual TResult Execute(object parameters)
        {
            // Throws when a subclass overrides ParametersType to be non-null without also
            // overriding Execute(object).
            if (this.ParametersType != null)
            {
                throw new InvalidOperationException("Cmdlet without parameters invoked with parameters");
            }

            Unused.Parameter(parameters);

            return this.Execute();
        }
    }
}
