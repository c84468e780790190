/*
 * Adapts parameterless cmdlet execution to typed parameters. Callers pass an untyped object, which
 * is cast to TParameters and routed to the abstract typed Execute. The parameterless path always
 * throws, and both overrides are sealed so subclasses cannot reopen them.
 */
using System;
using System.Globalization;
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	public abstract class CmdletWithResultBase<TResult, TParameters> : CmdletWithResultBase<TResult>
		where TParameters : CmdletParametersBase
	{
		protected abstract TResult Execute(TParameters parameters);

		public override Type ParametersType
		{
			get { return typeof (TParameters); }
		}

		/// <summary>
		/// Reaching this means the cmdlet was run without the parameters it requires.
		/// </summary>
		protected sealed override TResult Execute()
		{
			throw new InvalidOperationException("Cmdlet with parameters invoked without parameters");
		}

		/// <summary>
		/// Null is rejected first. A non-null object of the wrong type raises an ArgumentException
		/// naming the expected type.
		/// </summary>
		public sealed override TResult Execute(object parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var typedParameters = parameters as TParameters;
			if (typedParameters == null)
				throw new ArgumentException(
					string.Format(CultureInfo.InvariantCulture, "Expected parameters of type {0}", ParametersType),
					"parameters");

			return Execute(typedParameters);
		}
	}
}
