/*
 * Base for cmdlets that take no parameters and return nothing: Execute(object) discards its
 * argument and calls the parameterless Execute, unless a subclass has overridden ParametersType to
 * be non-null.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;

    using TordeRia;
    using TordeRia.Utilities;

    using Nfield.Capi.Client.Core.CmdletParameters;

    public abstract class CmdletBase : ICmdlet
    {
        protected abstract void Execute();

        public virtual Type ParametersType
        {
            get
            {
                return null;
            }
        }

        public virtual void Execute(object parameters)
        {
            if (this.ParametersType != null)
            {
                throw new InvalidOperationException("Cmdlet with parameters invoked without parameters");
            }

            // Any argument, null or not, is ignored rather than rejected.
            Unused.Parameter(parameters);

            this.Execute();
        }
    }
}
