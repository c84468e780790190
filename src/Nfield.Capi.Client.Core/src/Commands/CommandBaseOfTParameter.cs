/*
 * Synchronous form of the typed adapter: the sealed Execute rejects null and mismatched
 * parameters, then passes the cast value to the protected Execute that subclasses implement, with
 * the same onComplete.
 */
using System;
using System.Globalization;
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Commands
{
    public abstract class CommandBase<TParameter> : CommandBase
        where TParameter : CommandParameterBase
    {
        protected abstract void Execute(TParameter parameter, Action<CommandResult> onComplete);

        public sealed override Type ParameterType
        {
            get { return typeof (TParameter); }
        }

        public sealed override void Execute(CommandParameterBase parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");

            // The as-cast gives null rather than throwing when the runtime type is not TParameter,
            // and the check below turns that null into an ArgumentException.
            TParameter tparameter = parameter as TParameter;

            if (tparameter == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Wrong parameter type, expected {0}", typeof(TParameter)), "parameter");
            }

            Execute(tparameter, onComplete);
        }
    }
}
