/*
 * Base class for extensions of an execution context. It keeps the context it is attached to and
 * clears it again on detach.
 */
using System.ServiceModel;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class ExecutionContextExtensionBase : IExtension<IExecutionContext>
	{
		internal IExecutionContext ExecutionContext { get; set; }

		public virtual void Attach(IExecutionContext owner)
		{
			Ensure.ArgumentNotNull(owner, "owner");
			ExecutionContext = owner;
		}

		public virtual void Detach(IExecutionContext owner)
		{
			// Clears the reference whatever owner is passed; the owner is not checked against the
			// stored context.
			ExecutionContext = null;
		}
	}
}
