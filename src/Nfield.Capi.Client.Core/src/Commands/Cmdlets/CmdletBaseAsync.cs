namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using TordeRia;
    using TordeRia.Utilities;

    using Nfield.Capi.Client.Core.CmdletParameters;

    /// <summary>
    /// Async counterpart of CmdletBase for cmdlets without parameters. The invoker sets
    /// CancellationToken before ExecuteAsync runs.
    /// </summary>
    public abstract class CmdletBaseAsync : ICmdletAsync
    {
        protected abstract Task ExecuteAsync();

        public CancellationToken CancellationToken { get; set; }

        public virtual Type ParametersType
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// A parameterless cmdlet accepts any argument here, null or not, and ignores it.
        /// </summary>
        public virtual Task ExecuteAsync(object parameters)
        {
            // A subclass that overrides ParametersType without deriving from the generic class is
            // refused here instead of running without its parameters.
            if (this.ParametersType != null)
            {
                throw new InvalidOperationException("Cmdlet with parameters invoked without parameters");
            }

            Unused.Parameter(parameters);

            return this.ExecuteAsync();
        }
    }

    /// <summary>
    /// Async cmdlet with typed parameters; the untyped entry point casts to TParameters.
    /// </summary>
    public abstract class CmdletBaseAsync<TParameters> : CmdletBaseAsync
        where TParameters : CmdletParametersBase
    {
        protected abstract Task ExecuteAsync(TParameters parameters);

        public override Type ParametersType
        {
            get
            {
                return typeof(TParameters);
            }
        }

        /// <summary>
        /// Sealed, so a typed cmdlet never runs through the parameterless path; its typed overload
        /// is reached only through ExecuteAsync(object).
        /// </summary>
        protected sealed override Task ExecuteAsync()
        {
            throw new InvalidOperationException("Cmdlet with parameters invoked without parameters");
        }

        public sealed override Task ExecuteAsync(object parameters)
        {
            // Null is refused by Ensure before the cast, so only a non-null payload of the wrong
            // type reaches the ArgumentException below.
            Ensure.ArgumentNotNull(parameters, "parameters");

            var typedParameters = parameters as TParameters;
            if (typedParameters == null)
            {
                throw new ArgumentException(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "Expected parameters of type {0}", this.ParametersType),
                    "parameters");
            }

            return this.ExecuteAsync(typedParameters);
        }
    }
}
