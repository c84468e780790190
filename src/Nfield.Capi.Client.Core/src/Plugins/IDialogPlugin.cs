/*
 * Exposes one method per dialog, each taking only what that dialog needs, such as a survey id, an
 * address flag, or InterviewTempData for resuming an interview. ReleaseDialog and the
 * DialogReleased event, a plain EventHandler, cover dismissal.
 */
using System;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Plugins
{
    public interface IDialogPlugin
    {
        event EventHandler DialogReleased;

        void ShowSyncFailedDialog(string surveyId, bool isUnassigned, string titleResourceKey, bool forceUserServerSingIn);

        void ShowNoImageViewerAvailableDialog();

        void ShowNoPdfViewerAvailableDialog();

        void ShowUnassignedFromSurveyDialog();

        void ShowGpsDisabledDialog(string surveyId);

        void ShowLocationAccessDisabledDialog();

        void ShowExitApplicationDialog();

        void ShowRebootApplicationDialog();

        void ShowResumeOngoingInterviewDialog(InterviewTempData interviewTempData);

        void ShowExitInterviewDialog(bool hasAddress);

        void ReleaseDialog();
    }
}
