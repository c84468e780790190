/*
 * Finishes an interview on the device: it stops audio recording, returns the screen to portrait,
 * and for every end reason except a timeout records location, survey ETag and paradata and signs
 * the result. It then updates the active-interview store, removes the current interview, navigates
 * away and starts an automatic sync for the survey. Each side effect goes through the cmdlet
 * invoker, so the order in Execute is the order in which they run. When Execute returns normally,
 * the caller has received Ok.
 */
using System;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using TordeRia;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("EndInterview")]
    public class EndInterviewCommand : CommandBase<EndInterviewCommandParameter>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IActiveInterviewsStorageManager _activeInterviewStorageManager;

        public EndInterviewCommand(ICmdletInvoker cmdletInvoker, IActiveInterviewsStorageManager activeInterviewStorageManager)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(activeInterviewStorageManager, "activeInterviewStorageManager");

            _cmdletInvoker = cmdletInvoker;
            _activeInterviewStorageManager = activeInterviewStorageManager;
        }

        protected override void Execute(EndInterviewCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            _cmdletInvoker.StopGlobalRecording();
            _cmdletInvoker.SetScreenOrientation(InterviewOrientation.Portrait, true);

            // A timed-out interview skips the four store-and-sign steps but still goes through
            // storage management, navigation and sync below.
            if (parameter.EndReason != EndReason.Timeout)
            {
                _cmdletInvoker.StoreLocation(parameter.SurveyId, parameter.InterviewId);
                _cmdletInvoker.StoreSurveyETag(parameter.SurveyId);
                _cmdletInvoker.StoreParaData(parameter.SurveyId, parameter.InterviewId);
                _cmdletInvoker.SignInterviewResult(parameter.SurveyId, parameter.InterviewId);
            }

            ManageInterviewStorage(parameter);

            _cmdletInvoker.RemoveCurrentInterview();
            _cmdletInvoker.NavigateFromInterview(parameter.SurveyId, parameter.InterviewId, parameter.AddressId, parameter.SamplingPointId, parameter.IsSuspended, true);
            _cmdletInvoker.KickoffAutoSync(parameter.SurveyId);

            onComplete(CommandResult.Ok);
        }

        /// <summary>
        /// Only a Rejected end removes the interview from the active store; any other reason,
        /// Timeout included, adds it.
        /// </summary>
        private void ManageInterviewStorage(EndInterviewCommandParameter parameter)
        {
            if (parameter.EndReason == EndReason.Rejected)
            {
                _activeInterviewStorageManager.Remove(parameter.SurveyId, parameter.InterviewId);
            }
            else
            {
                _activeInterviewStorageManager.Add(parameter.SurveyId, parameter.InterviewId);
            }
        }
    }
}
