/*
 * Asks the UI to show or close dialogs by sending it one anonymous object per request through the
 * plugin base. Each Show method sends its own type string, plus the ids, flags or resource key
 * that dialog needs. ReleaseDialog sends null and then raises DialogReleased, so other code can
 * react once the dialog is gone.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Model;
using TordeRia.DependencyInjection;
using TordeRia.Json;

namespace Nfield.Capi.Client.Core.Plugins
{
    [Binding(typeof(IDialogPlugin), Behavior = BindingBehavior.Single)]
    internal sealed class DialogPlugin : PluginBase, IDialogPlugin
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "called by dependency resolver")]
        public DialogPlugin(ICommandCallbackResultsManager commandCallbackResultsManager,
                            IJsonConverter jsonConverter)
            : base(commandCallbackResultsManager, jsonConverter)
        {
        }

        /// <summary>
        /// Returns false, where NavigationPlugin returns true; the base class decides what this
        /// setting does after each send.
        /// </summary>
        protected override bool StopPollingAfterMessageIsSentToUi
        {
            get { return false; }
        }

        public void ShowSyncFailedDialog(string surveyId, bool isUnassigned, string titleResourceKey, bool forceUserServerSingIn)
        {
            // Property names are taken from the parameter names, including forceUserServerSingIn,
            // so the UI has to read that exact spelling.
            SendToUi(new {type = "SyncFailed", titleResourceKey, surveyId, isUnassigned, forceUserServerSingIn});
        }

        public void ShowNoImageViewerAvailableDialog()
        {
            SendToUi(new {type = "NoImageViewerAvailable"});
        }

        public void ShowNoPdfViewerAvailableDialog()
        {
            SendToUi(new { type = "NoPdfViewerAvailable" });
        }

        public void ShowUnassignedFromSurveyDialog()
        {
            SendToUi(new { type = "UnassignedFromSurvey" });
        }

        public void ShowGpsDisabledDialog(string surveyId)
        {
            SendToUi(new { type = "GpsDisabled", surveyId });
        }

        public void ShowLocationAccessDisabledDialog()
        {
            SendToUi(new { type = "LocationAccessDisabled" });
        }

        public void ShowExitApplicationDialog()
        {
            SendToUi(new { type = "ExitApplication" });
        }

        public void ShowRebootApplicationDialog()
        {
            SendToUi(new { type = "RebootApplication" });
        }

        public void ShowSignInFailedDialog(string domainName, string userName, string password)
        {
            SendToUi(new { type = "SignInFailed", domainName, userName, password });
        }

        public void ShowIncorrectCredentialsDialog(string domainName, string userName, string password)
        {
            SendToUi(new { type = "IncorrectCredentials", domainName, userName, password });
        }

        public void ShowNoSyncUrlDialog()
        {
            SendToUi(new { type = "NoSyncUrl" });
        }

        public void ShowServerAuthenticationRequiredErrorDialog()
        {
            SendToUi(new { type = "ServerAuthenticationRequiredError" });
        }

        public void ShowSignInServerErrorDialog(string titleResourceKey)
        {
            SendToUi(new { type = "SignInServerError", titleResourceKey });
        }

        public void ShowResumeOngoingInterviewDialog(InterviewTempData interviewTempData)
        {
            // With null temp data the method returns without sending anything.
            if (interviewTempData == null)
            {
                return;
            }

            // Members projected from interviewTempData keep their own names, such as SurveyId and
            // QuotaLevels, beside the lowercase type property.
            SendToUi(new
                         {
                             type = "ResumeOngoingInterview",
                             interviewTempData.SurveyId,
                             interviewTempData.HasWorkPackage,
                             interviewTempData.QuotaLevels,
                             interviewTempData.IsTest,
                             interviewTempData.SamplingPointId,
                             interviewTempData.AddressId
                         });
        }

        public void ShowExitInterviewDialog(bool isEuroBarometerSurvey)
        {
            // The flag only picks which of two type strings the UI gets; no other data is sent in
            // either case.
            if (isEuroBarometerSurvey)
            {
                SendToUi(new { type = "ExitInterviewForEuroBarometer" });
            }
            else
            {
                SendToUi(new { type = "ExitInterview" });
            }
        }

        public void ReleaseDialog()
        {
            // Null is sent to the UI first, and the event fires only after that send returns.
            SendToUi(null);
            // Copying the delegate to a local means that a subscriber who unsubscribes on another
            // thread, between the check and the call, cannot cause a null invocation. Handlers get
            // null as their event args.
            var handler = DialogReleased;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        public event EventHandler DialogReleased;
    }
}
