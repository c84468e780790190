namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;

    using TordeRia;
    using TordeRia.Utilities;

    using Nfield.Capi.Client.Core.CmdletParameters;

    /// <summary>
    /// Async counterpart of CmdletWithResultBase for cmdlets without parameters. The invoker sets
    /// CancellationToken before ExecuteAsync runs.
    /// </summary>
    public abstract class CmdletWithResultBaseAsync<TResult> : ICmdletWithResultAsync<TResult>
    {
        protected abstract Task<TResult> ExecuteAsync();

        public CancellationToken CancellationToken { get; set; }

        public virtual Type ParametersType
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// A cmdlet that declares a parameters type but did not override this entry point is
        /// rejected here, so its input is never silently dropped. Otherwise the argument is ignored
        /// and may be null.
        /// </summary>
        public virtual Task<TResult> ExecuteAsync(object parameters)
        {
            if (this.ParametersType != null)
            {
                throw new InvalidOperationException("Cmdlet without parameters invoked with parameters");
            }

            Unused.Parameter(parameters);

            return this.ExecuteAsync();
        }
    }

    /// <summary>
    /// Async cmdlet with typed parameters and a result; the untyped entry point casts to
    /// TParameters.
    /// </summary>
    public abstract class CmdletWithResultBaseAsync<TResult, TParameters> : CmdletWithResultBaseAsync<TResult>
        where TParameters : CmdletParametersBase
    {
        protected abstract Task<TResult> ExecuteAsync(TParameters parameters);

        public override Type ParametersType
        {
            get
            {
                return typeof(TParameters);
            }
        }

        /// <summary>
        /// Sealed and throwing, so a typed cmdlet can only run through the checked
        /// ExecuteAsync(object) path and never without parameters.
        /// </summary>
        protected sealed override Task<TResult> ExecuteAsync()
        {
            throw new InvalidOperationException("Cmdlet with parameters invoked without parameters");
        }

        public sealed override Task<TResult> ExecuteAsync(object parameters)
        {
            // Null is rejected before the cast, so the message below is only ever about a wrong
            // type.
            Ensure.ArgumentNotNull(parameters, "parameters");

            // A parameters object of the wrong type becomes null here and is rejected, rather than
            // reaching the typed overload as null.
            var typedParameters = parameters as TParameters;
            if (typedParameters == null)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "Expected parameters of type {0}", this.ParametersType),
                    "parameters");
            }

            return this.ExecuteAsync(typedParameters);
        }
    }
}
