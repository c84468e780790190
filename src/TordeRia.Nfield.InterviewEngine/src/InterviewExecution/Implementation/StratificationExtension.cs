/*
 * Keeps the last stratification rejection reason in StratificationState. Assigning
 * LastStratificationRejectionReason first records the old value as a StratificationChange in the
 * current position's change history, then stores the new value, so the assignment can be undone.
 * ResetLastStratificationRejectionReason writes without recording anything, and it is the call
 * StratificationChange makes when undone.
 */
using System.Threading;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class StratificationExtension : ExecutionContextExtensionBase<IStratificationExtension, StratificationState>, IStratificationExtension
    {
        private readonly IChangeFactory _changeFactory;

        public StratificationExtension(IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _changeFactory = changeFactory;
        }

        /// <summary>
        /// Looked up from the context on every access rather than cached.
        /// </summary>
        private IPosition Position => ExecutionContext.GetExtension<IPosition>();

        public void ResetLastStratificationRejectionReason(string reason)
        {
            State.LastStratificationRejectionReason = reason;
        }

        public string LastStratificationRejectionReason
        {
            get => State.LastStratificationRejectionReason;
            set
            {
                // The change has to be created before the assignment below so that it captures the
                // old reason.
                var change = _changeFactory.CreateStratificationChange(State.LastStratificationRejectionReason);
                var changeHistory = Position.Current.ChangeHistory;
                changeHistory.Add(change);

                State.LastStratificationRejectionReason = value;
            }
        }
    }
}
