/*
 * Adapts a cmdlet with typed parameters to the untyped ICmdlet entry point. ParametersType reports
 * TParameters, the parameterless Execute is sealed to throw, and Execute(object) casts its
 * argument and forwards it to the typed Execute.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Globalization;

    using TordeRia;
    using TordeRia.Utilities;

    using Nfield.Capi.Client.Core.CmdletParameters;

    public abstract class CmdletBase<TParameters> : CmdletBase
        where TParameters : CmdletParametersBase
    {
        protected abstract void Execute(TParameters parameters);

        public override Type ParametersType
        {
            get
            {
                return typeof(TParameters);
            }
        }

        protected sealed override void Execute()
        {
            throw new InvalidOperationException("Cmdlet with parameters invoked without parameters");
        }

        public sealed override void Execute(object parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            // An object of any other type casts to null, so it ends in the ArgumentException
            // below, which names the expected type.
            var typedParameters = parameters as TParameters;

            if (typedParameters == null)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "Expected parameters of type {0}", this.ParametersType),
                    "parameters");
            }

            this.Execute(typedParameters);
        }
    }
}
