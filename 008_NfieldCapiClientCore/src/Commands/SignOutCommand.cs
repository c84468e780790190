/*
 * Signs the current user out. Execute stops auto-sync without waiting for it, replaces the current
 * user with an empty one, navigates to the sign-in screen and reports Ok.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Communication;
    using Nfield.Capi.Client.Core.Providers;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.Logging;

    using Serilog;

    [CommandDefinition("SignOut")]
    public class SignOutCommand : CommandWithoutParametersBase
    {
        private readonly INavigationProvider _navigationProvider;
        private readonly IAutoSyncService _autoSyncService;
        private readonly ILogger _log;

        public SignOutCommand(INavigationProvider navigationProvider, IAutoSyncService autoSyncService, ILogger log)
        {
            Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");
            Ensure.ArgumentNotNull(autoSyncService, "autoSyncService");
            Ensure.ArgumentNotNull(log, "log");

            _navigationProvider = navigationProvider;
            _autoSyncService = autoSyncService;
            _log = log.ForContext(this.GetType());
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            // Stop returns a task. ClearQueue runs in a continuation once that task ends, and
            // ContinueWith runs it even if Stop faults. The rest of the method continues while the
            // stop is still pending.
            _autoSyncService.Stop().ContinueWith(t =>
            {
                _autoSyncService.ClearQueue();
            });

            // The null check only decides whether the sign-out is logged; the user is replaced in
            // both cases.
            if (CurrentUser.Current != null)
            {
                _log.Verbose("Signing out user");
            }

            // Clear current user
            CurrentUser.Current = new CurrentUser();

            // Redirect to the sign-in screen.
            _navigationProvider.GoToUrl(ScreensUrls.SignInUrl);
            // The null-conditional call skips the result when no callback was supplied.
            onComplete?.Invoke(CommandResult.Ok);
        }
    }
}
