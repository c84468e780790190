/*
 * Signs an interviewer in. Execute authenticates the credentials and switches on the returned
 * status. Three failure statuses each show a dialog, log a warning and report that status. Any
 * other status counts as success: ExchangeKeys trades encryption and signing keys, then auto-sync
 * starts and a ChangeLogDirectoryCommand is dispatched. ExchangeKeys cleans up the local user on
 * failure and rethrows, so Execute's catch blocks produce the ServerError result. Successful and
 * rejected sign-ins report only the SignInStatusCode, wrapped in SignInCommandData.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;

    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Commands.Cmdlets;
    using Nfield.Capi.Client.Core.Communication;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CommandStatusCodes;
    using Nfield.Capi.Client.Core.Infrastructure;
    using Nfield.Capi.Client.Core.Plugins;

    using TordeRia;
    using TordeRia.Json;
    using TordeRia.Logging;

    using Serilog;

    [CommandDefinition("SignIn")]
    public class SignInCommand : CommandBase<SignInCommandParameter>
    {
        private readonly ILogger _logger;

        private readonly IAuthenticationHandler _authenticationHandler;

        private readonly IDialogPlugin _dialogPlugin;

        private readonly ICmdletInvoker _cmdletInvoker;

        private readonly IAutoSyncService _autoSyncService;

        private readonly ICommandProcessor _commandProcessor;

        private readonly IJsonConverter _jsonConverter;

        public SignInCommand(ILogger logger, IAuthenticationHandler authenticationHandler, IDialogPlugin dialogPlugin, ICmdletInvoker cmdletInvoker, IAutoSyncService autoSyncService, ICommandProcessor commandProcessor, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(authenticationHandler, "authenticationHandler");
            Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(autoSyncService, "autoSyncService");
            Ensure.ArgumentNotNull(commandProcessor, "commandProcessor");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");

            _logger = logger.ForContext(this.GetType());
            _authenticationHandler = authenticationHandler;
            _dialogPlugin = dialogPlugin;
            _cmdletInvoker = cmdletInvoker;
            _autoSyncService = autoSyncService;
            _commandProcessor = commandProcessor;
            _jsonConverter = jsonConverter;
        }

        protected override void Execute(SignInCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {            
                    // The SignInToApp flag is passed through unchanged; the authentication handler
                    // alone decides what the flag changes.
                    var authenticationResult = _authenticationHandler.Authenticate(parameter.DomainName, parameter.UserName, parameter.Password, parameter.SignInToApp);

                    switch (authenticationResult.Status)
                    {
                        case SignInStatusCode.VersionTooLow:
                            _dialogPlugin.ShowSignInServerErrorDialog("messages.sign-in.version-error");
                            _logger.Warning("Capi client version too low; not signing in.");
                            // For the three known failure statuses, the status is still reported
                            // as a normal data result, not as ServerError.
                            onComplete(CreateCommandResultFromAuthResult(authenticationResult));
                            break;

                        case SignInStatusCode.DomainInactive:
                            _dialogPlugin.ShowSignInServerErrorDialog("messages.domain-inactive");
                            _logger.Warning("Domain is inactive.");
                            onComplete(CreateCommandResultFromAuthResult(authenticationResult));
                            break;

                        case SignInStatusCode.UnsuccessfulAppAuthentication:
                            _dialogPlugin.ShowIncorrectCredentialsDialog(parameter.DomainName, parameter.UserName, parameter.Password);
                            _logger.Warning("Sign-in unsuccessful");
                            onComplete(CreateCommandResultFromAuthResult(authenticationResult));
                            break;
                        
                        // Every status other than the three above reaches this branch, so each of
                        // them is treated as a successful sign-in.
                        default:
                            // Keys are exchanged first. If the exchange throws, auto-sync is not
                            // started, the log-directory command is not sent, and the catch blocks
                            // below report the error.
                            ExchangeKeys(authenticationResult, parameter.Password);
                            _logger.WithCustomProperty("InterviewerId", authenticationResult.User.InterviewerId).Verbose("Sign-in successful for user");

                            _autoSyncService.Start();
                            // Sends the ChangeLogDirectoryCommand through the command processor,
                            // using JSON serialized from an anonymous object that sets
                            // shouldLogVerbose to true.
                            _commandProcessor.ProcessCommand(typeof(ChangeLogDirectoryCommand), _jsonConverter.SerializeObject(new { shouldLogVerbose = true }));
                            onComplete(CreateCommandResultFromAuthResult(authenticationResult));
                            break;
                    }
            }
            catch (ServerAuthenticationRequiredException ex)
            {
                // No dialog is shown here. When this exception comes from ExchangeKeys, that
                // method has already shown the server-authentication dialog. It also catches the
                // same exception if Authenticate throws it.
                var message = StringExtensions.FormatInvariant("Server authentication required for key exchange. ({0})", ex.Message);
                onComplete(CreateServerErrorCommandResult(message));
            }
            catch (Exception ex)
            {
                // This also catches the ServerCommunicationException that ExchangeKeys rethrows,
                // so that case gets a dialog mapped from its exception type.
                var errorDialogMessageKey = HandleErrorMessage(ex);
                _dialogPlugin.ShowSignInServerErrorDialog(errorDialogMessageKey);
                onComplete(CreateServerErrorCommandResult(ex.Message));
            }
        }

        /// <summary>
        /// Logs the error and chooses a dialog message key by comparing the type names of the
        /// exception and its inner exception as strings. Unknown host is checked first, then socket
        /// timeout, then SSL handshake. The default is the generic server-error key. For example, a
        /// wrapper whose InnerException is named SocketTimeoutException yields the timeout key.
        /// </summary>
        private string HandleErrorMessage(Exception ex)
        {
            _logger.Error(ex, "Error signing in");
            
            var errorDialogMessageKey = "messages.server-error";

            var exceptionType = ex.GetType().Name;
            var innerExceptionType = ex.InnerException?.GetType().Name;
            if (exceptionType == "UnknownHostException" ||
                innerExceptionType == "UnknownHostException")
            {
                errorDialogMessageKey = "messages.unknownhost-error";
            }
            else if (exceptionType == "SocketTimeoutException" ||
                     innerExceptionType == "SocketTimeoutException")
            {
                errorDialogMessageKey = "messages.timeout-error";
            }
            else if (exceptionType == "SSLHandshakeException" ||
                     innerExceptionType == "SSLHandshakeException")
            {
                //.Net: Also need to check, if innerException of innerException is a SSLException 
                if (ex.InnerException?.GetType().Name == "CertificateException" ||
                    ex.InnerException?.InnerException?.GetType().Name == "CertificateException")
                {
                    // An SSL handshake failure changes the key only when a CertificateException is
                    // found one or two levels down. Otherwise the key stays as the generic
                    // server-error key.
                    errorDialogMessageKey = "messages.certificate-error";
                }
            }
            return errorDialogMessageKey;
        }

        /// <summary>
        /// The encryption key is exchanged before the signing key. If the first exchange throws,
        /// the second is not attempted.
        /// </summary>
        private void ExchangeKeys(AuthenticationResult authenticationResult, string password)
        {
            var user = authenticationResult.User;
            try
            {
                _cmdletInvoker.ExchangeEncryptionKey(authenticationResult, password);
                _cmdletInvoker.ExchangeSigningKey(authenticationResult, password);
            }
            catch (ServerAuthenticationRequiredException)
            {
                _logger.Error("Key exchange authentication error: server authentication required");
                _logger.WithCustomProperty("InterviewerId", user.InterviewerId).Verbose("Invalidate local user");
                // When server authentication is required, the user is marked for a forced server
                // sync and a dedicated dialog is shown. The rethrow then lets Execute report
                // ServerError.
                _authenticationHandler.MarkForceServerSync(user);
                _dialogPlugin.ShowServerAuthenticationRequiredErrorDialog();
                throw;
            }
            catch (ServerCommunicationException ex)
            {
                _logger.Error(ex, "Server communication error");
                _logger.WithCustomProperty("InterviewerId", user.InterviewerId).Verbose("Invalidate local user");
                // On a communication failure the local user is invalidated and the exception is
                // rethrown without a dialog. Execute's general catch then shows the mapped error
                // dialog.
                _authenticationHandler.InvalidateLocalUser(user);
                throw;
            }
        }

        private static CommandResult CreateServerErrorCommandResult(string message)
        {
            return new CommandResult(new CommandStatus(CommandStatusCode.ServerError, message));
        }

        /// <summary>
        /// Only the authentication status goes into the result; the user data in the
        /// AuthenticationResult is not passed on.
        /// </summary>
        private static CommandResult<SignInCommandData> CreateCommandResultFromAuthResult(AuthenticationResult authResult)
        {
            return new CommandResult<SignInCommandData>(new SignInCommandData { AuthenticationResult = authResult.Status });
        }
    }

    /// <summary>
    /// This is the result payload of SignInCommand; it carries the SignInStatusCode returned by
    /// authentication.
    /// </summary>
    public class SignInCommandData
    {
        public SignInStatusCode AuthenticationResult { get; set; }
    }
}
