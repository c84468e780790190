/*
 * Contract for the dialogs the client can raise, each as a void call: sync failure, sign-in and
 * credential errors, missing viewers, GPS and location access, unassignment, resuming an ongoing
 * interview and exiting. ReleaseDialog pairs with the DialogReleased event, whose plain
 * EventHandler carries no dialog-specific data.
 */
using System;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Plugins
{
    public interface IDialogPlugin
    {
        void ShowSyncFailedDialog(string surveyId, bool isUnassigned, string titleResourceKey);

        void ShowNoImageViewerAvailableDialog();

        void ShowNoPdfViewerAvailableDialog();

        void ShowUnassignedFromSurveyDialog();

        void ShowGpsDisabledDialog(string surveyId);

        void ShowLocationAccessDisabledDialog();

        void ShowExitApplicationDialog();

        /// <summary>
        /// Both sign-in failure dialogs receive the same three strings as arguments: domain name,
        /// user name and password.
        /// </summary>
        void ShowSignInFailedDialog(string domainName, string userName, string password);

        void ShowIncorrectCredentialsDialog(string domainName, string userName, string password);

        void ShowNoSyncUrlDialog();

        void ShowServerAuthenticationRequiredErrorDialog();

        void ShowSignInServerErrorDialog(string titleResourceKey);

        void ShowResumeOngoingInterviewDialog(InterviewTempData interviewTempData);

        void ShowExitInterviewDialog(bool isEuroBarometerSurvey);

        void ReleaseDialog();

        event EventHandler DialogReleased;
    }
}
