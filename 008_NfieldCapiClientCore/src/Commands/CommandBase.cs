/*
 * Defines the non-generic command contract and a typed base that casts the incoming parameter to
 * its own parameter type. Callers can then run any command through CommandBase, while subclasses
 * implement a strongly typed Execute.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using System.Globalization;
    using CommandParameters;
    using TordeRia;

    public abstract class CommandBase
    {
        public abstract Type ParameterType { get; }

        public abstract void Execute(CommandParameterBase parameter, Action<CommandResult> onComplete);
    }

    /// <summary>
    /// Subclasses supply only the typed Execute; ParameterType and the untyped Execute are sealed
    /// here.
    /// </summary>
    public abstract class CommandBase<TParameter> : CommandBase where TParameter : CommandParameterBase
    {
        protected abstract void Execute(TParameter parameter, Action<CommandResult> onComplete);

        public sealed override Type ParameterType
        {
            get { return typeof(TParameter); }
        }

        /// <summary>
        /// A null parameter fails Ensure first. A parameter of another CommandParameterBase type
        /// then fails the as-cast and raises ArgumentException naming the expected type.
        /// </summary>
        public sealed override void Execute(CommandParameterBase parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");

            var actualParameter = parameter as TParameter;
            if (actualParameter == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Wrong parameter type, expected {0}", typeof(TParameter)), "parameter");
            }

            this.Execute(actualParameter, onComplete);
        }
    }
}
