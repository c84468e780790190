/*
 * Base for context extensions: Attach stores the owning context, Detach clears it, and
 * RegistrationType reports the generic type argument that ExecutionContext uses as the lookup key.
 */
using System;
using System.ServiceModel;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class ExecutionContextExtensionBase<TExtensionType, TState> : ExecutionContextExtensionBase<TExtensionType> where TState : class, IState
    {
        /// <summary>
        /// Read through the owner's state provider on each access, so it only works while attached.
        /// </summary>
        internal TState State => ExecutionContext.StateProvider.GetState<TState>();
    }

    internal class ExecutionContextExtensionBase<TExtensionType> : IExecutionContextExtension
    {
        internal IExecutionContext ExecutionContext { get; set; }

        public virtual void Attach(IExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");

            ExecutionContext = owner;
        }

        public virtual void Detach(IExecutionContext owner)
        {
            ExecutionContext = null;
        }

        public Type RegistrationType { get; } = typeof(TExtensionType);
    }
}
