/*
 * Adapts the untyped asynchronous command contract to one typed parameter. The public ExecuteAsync
 * checks and casts the incoming parameter, then awaits the protected typed overload that
 * subclasses implement. ParameterType reports TParameter, so CommandProcessor deserializes JSON
 * into that type before calling.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Commands
{
    public abstract class CommandBaseAsync<TParameter> : CommandBaseAsync
        where TParameter : CommandParameterBase
    {
        protected abstract Task ExecuteAsync(TParameter parameter, Action<CommandResult> onComplete, CancellationToken cancellationToken);

        public sealed override Type ParameterType
        {
            get { return typeof (TParameter); }
        }

        public sealed override async Task ExecuteAsync(CommandParameterBase parameter, Action<CommandResult> onComplete, CancellationToken cancellationToken)
        {
            // The cast happens before any awaiting, so a bad parameter faults the returned task
            // before the subclass code runs.
            var typeParam = GetTParameter(parameter);
            await ExecuteAsync(typeParam, onComplete, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A null parameter fails the Ensure check. A parameter of another type fails the as-cast
        /// and raises an ArgumentException that names the expected type, so the typed overload
        /// never sees null or a mismatched type.
        /// </summary>
        private static TParameter GetTParameter(object parameter)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");

            TParameter tparameter = parameter as TParameter;

            if (tparameter == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Expected parameters of type {0}", typeof(TParameter)), "parameter");
            }
            return tparameter;
        }
    }
}
