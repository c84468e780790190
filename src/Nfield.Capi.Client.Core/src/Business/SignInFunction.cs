/*
 * Signs a user in, either against the local app or against the server depending on the SignInToApp
 * flag, and returns the authentication result as received. Only a successful status triggers
 * follow-up work, in this order: restart auto sync, switch the log directory to the current user's
 * domain, log sign-in properties, rebuild the interviews cache and clear the web cache. Exceptions
 * are logged and rethrown, so callers still see them. The authentication handler is resolved on
 * each call rather than injected.
 */
using System.Threading;

namespace Nfield.Capi.Client.Core.Business
{
    using System;
    using System.Threading.Tasks;

    using Nfield.Capi.Client.Core.Business.Models;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.Commands.Cmdlets;
    using Nfield.Capi.Client.Core.Communication;
    using Nfield.Capi.Client.Core.FormsInterfaces;
    using Nfield.Capi.Client.Core.Logging;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.DependencyInjection;

    using Serilog;

    [Binding(typeof(ISignInFunction), Behavior = BindingBehavior.MultiInstance)]
    public class SignInFunction : ISignInFunction
    {
        #region Fields

        private readonly ILogger _logger;

        private readonly IEnvironmentFuncs _environmentFuncs;

        private readonly IAutoSyncService _autoSyncService;

        private readonly ICmdletInvoker _cmdletInvoker;

        private readonly ILogRecycler _logRecycler;

        private readonly ICurrentUser _currentUser;

        #endregion

        #region Constructors and Destructors

        public SignInFunction(
            ILogger logger,
            IEnvironmentFuncs environmentFuncs,
            IAutoSyncService autoSyncService,
            ICmdletInvoker cmdletInvoker,
            ILogRecycler logRecycler,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
            Ensure.ArgumentNotNull(autoSyncService, "autoSyncService");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(logRecycler, "logRecycler");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            this._logger = logger.ForContext(this.GetType());
            this._environmentFuncs = environmentFuncs;
            this._autoSyncService = autoSyncService;
            this._cmdletInvoker = cmdletInvoker;
            this._logRecycler = logRecycler;
            this._currentUser = currentUser;
        }

        #endregion

        #region Public Methods and Operators

        public async Task<AuthenticationResult> ExecuteAsync(SignInParameter parameter)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");

            // The handler is taken from the global resolver at call time, so each sign-in uses
            // whatever handler the resolver returns at that moment.
            var authenticationHandler = DependencyResolverProvider.Current.Resolve<IAuthenticationHandler>();

            return await this.AuthenticateAsync(parameter, authenticationHandler).ConfigureAwait(false);
        }

        #endregion

        private async Task<AuthenticationResult> AuthenticateAsync(
            SignInParameter parameter,
            IAuthenticationHandler authenticationHandler)
        {
            try
            {
                // Only the domain and user names are written to this debug entry; the password is
                // not part of the message.
                this._logger.Debug("SignInFunction - Parameter: " + parameter.DomainName + " " + parameter.UserName);

                // The API client session is initialised before either authentication path runs.
                this._environmentFuncs.InitApiClientSession();
                AuthenticationResult authResult;

                // The local check is called synchronously, while the server path is awaited. Both
                // give the same AuthenticationResult type, so the code after this branch treats
                // them alike.
                if (parameter.SignInToApp)
                {
                    authResult = authenticationHandler.AuthenticateToLocalApp(
                        parameter.DomainName,
                        parameter.UserName,
                        parameter.Password);
                }
                else
                {
                    authResult = await authenticationHandler.AuthenticateToServerAsync(
                        parameter.DomainName,
                        parameter.UserName,
                        parameter.Password)
                        .ConfigureAwait(false);
                }

                this._logger.Debug($"SignInFunction AuthenticationStatus: {authResult.Status}");

                // Any status other than Success skips all of the follow-up work, and the result is
                // returned unchanged.
                if (AuthenticationStatus.Success.Equals(authResult.Status))
                {
                    // Restart auto sync service if user is logged on while auto sync is running, it will auto logon and sync to another survey
                    this._autoSyncService.Start(CancellationToken.None);

                    // The log directory is switched before the sign-in properties are written
                    // below.
                    this._logRecycler.ChangeLogDirectory(this._currentUser.DomainId, true);

                    var logProperties = LogHelper.GetSigninProperties(
                        this._currentUser.DomainId,
                        authResult.User.InterviewerId,
                        parameter.UserName,
                        parameter.DomainName);
                    // The properties string is wrapped in braces and joined into the message
                    // template itself, not passed as a separate log property.
                    this._logger.Information("SignInFunction Properties: {" + logProperties + "}");

                    // The interviews cache is stopped and then initialised again within the
                    // sign-in. Neither await can be cancelled, because both use
                    // CancellationToken.None.
                    await this._cmdletInvoker.StopInterviewsCacheAsync(CancellationToken.None).ConfigureAwait(false);
                    await this._cmdletInvoker.InitializeInterviewsCacheAsync(CancellationToken.None).ConfigureAwait(false);

                    this._environmentFuncs.ClearWebCache();
                }

                return authResult;
            }
            catch (Exception e)
            {
                this._logger.Error(e, "SignInFunction exception");
                // A bare throw rethrows the caught exception with its original stack trace after
                // it has been logged.
                throw;
            }
        }
    }
}
