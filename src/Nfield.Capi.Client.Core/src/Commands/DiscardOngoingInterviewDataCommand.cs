/*
 * Hands the four IDs carried by the command parameter to the injected cmdlet invoker for deletion,
 * then reports success through the completion callback.
 */
using System;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Deletes the ongoing interview data for the given survey, interview, sampling point and
    /// address.
    /// </summary>
    [CommandDefinition("DiscardOngoingInterview")]
    public class DiscardOngoingInterviewDataCommand : CommandBase<DiscardOngoingInterviewDataCommandParameter>
    {
        private readonly ICmdletInvoker _cmdletInvoker;

        public DiscardOngoingInterviewDataCommand(ICmdletInvoker cmdletInvoker)
        {
            // Rejecting null here lets Execute call the invoker without checking it.
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            _cmdletInvoker = cmdletInvoker;
        }

        protected override void Execute(DiscardOngoingInterviewDataCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");

            _cmdletInvoker.DeleteOnGoingInterviewData(parameter.SurveyId, parameter.InterviewId, parameter.SamplingPointId, parameter.AddressId);
            // Runs only after the delete call returns, so an exception from the invoker skips this
            // callback.
            onComplete(CommandResult.Ok);
        }
    }
}
