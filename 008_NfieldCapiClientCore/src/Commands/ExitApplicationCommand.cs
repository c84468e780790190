/*
 * Shuts the application down: it clears the signed-in user's password and supervisor flag when a
 * user is present, stops the interview service and then finishes the app.
 */
using System;
using Nfield.Capi.Client.Core.Infrastructure;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("ExitApplication")]
    public class ExitApplicationCommand : CommandWithoutParametersBase
    {
        private readonly IInterviewServiceManager _interviewServiceManager;
        private readonly IExitApplication _exitApplication;

        public ExitApplicationCommand(IInterviewServiceManager interviewServiceManager, IExitApplication exitApplication)
        {
            Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");
            Ensure.ArgumentNotNull(exitApplication, "exitApplication");
            _interviewServiceManager = interviewServiceManager;
            _exitApplication = exitApplication;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            // No result is reported to the caller here; the command ends by finishing the
            // application.
            Unused.Parameter(onComplete);
            // The null check lets exit proceed when nobody is signed in.
            if (ClientData.CurrentUser.Current != null)
            {
                ClientData.CurrentUser.Current.Password = null;
                ClientData.CurrentUser.Current.IsSupervisor = false;
            } 
            _interviewServiceManager.StopService();
            _exitApplication.Finish();
        }
    }
}
