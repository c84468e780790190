/*
 * Signs a user in, either against the local app or against the server, depending on the
 * parameter's flag. On success it starts auto sync and turns on file logging by dispatching
 * ChangeLogDirectoryCommand through the command processor. It then logs the sign-in properties,
 * restarts the interviews cache and clears the web cache. Every outcome is returned as
 * SignInCommandData wrapping the authentication status, and any exception is logged and reported
 * as ErrorServer.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using TordeRia.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("SignIn", runAsync: true)]
	public class SignInCommand : CommandBaseAsync<SignInCommandParameter>
	{
		#region Fields

		private readonly ILogger _logger;
		private readonly IAuthenticationHandler _authenticationHandler;
		private readonly IAutoSyncService _autoSyncService;
		private readonly ICommandProcessor _commandProcessor;
		private readonly IJsonConverter _jsonConverter;
		private readonly ICmdletInvoker _cmdletInvoker;
		private readonly IEnvironmentFuncs _environmentFuncs;

		/// <summary>
		/// Set at the start of each ExecuteAsync call and then read for the credentials and the
		/// logged sign-in properties.
		/// </summary>
		SignInCommandParameter _parameter;

		#endregion

		#region Constructors

		public SignInCommand(
			ILogger logger, 
			IAuthenticationHandler authenticationHandler, 
			IAutoSyncService autoSyncService,
			ICommandProcessor commandProcessor,
			IJsonConverter jsonConverter,
			ICmdletInvoker cmdletInvoker,
			IEnvironmentFuncs environmentFuncs)
		{
			Ensure.ArgumentNotNull(logger, "logger");
			Ensure.ArgumentNotNull(authenticationHandler, "authenticationHandler");
			Ensure.ArgumentNotNull(autoSyncService, "autoSyncService");
			Ensure.ArgumentNotNull(commandProcessor, "commandProcessor");
			Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
			
			_logger = logger.ForContext(GetType());
			_authenticationHandler = authenticationHandler;
			_autoSyncService = autoSyncService;
			_commandProcessor = commandProcessor;
			_jsonConverter = jsonConverter;
			_cmdletInvoker = cmdletInvoker;
			_environmentFuncs = environmentFuncs;
		}

		#endregion

		#region Methods
		protected override async Task ExecuteAsync(SignInCommandParameter parameter, System.Action<CommandResult> onComplete, CancellationToken cancellationToken)
		{
			Ensure.ArgumentNotNull(parameter, "parameter");
			Ensure.ArgumentNotNull(onComplete, "onComplete");
			_parameter = parameter;
			try
			{
				AuthenticationResult authResult;
				// Local sign-in is a synchronous call; only the server path is awaited.
				if (parameter.SignInToApp)
				{
					authResult = _authenticationHandler.AuthenticateToLocalApp(_parameter.DomainName, _parameter.UserName,
						_parameter.Password);
				}
				else
				{
					authResult = await _authenticationHandler.AuthenticateToServerAsync(_parameter.DomainName, _parameter.UserName,
						_parameter.Password).ConfigureAwait(false);
				}

				// Any status other than Success skips all the side effects below and goes straight
				// into the result.
				if (authResult.Status.Equals(AuthenticationStatus.Success))
				{
					_autoSyncService.Start(cancellationToken);

					// An anonymous object is serialised to JSON because ProcessCommandAsync
					// receives the command parameter as serialised text.
					var changeLogDirectoryCommandParameter = new { EnableLogToFile = true };
					
					await _commandProcessor.ProcessCommandAsync(typeof(ChangeLogDirectoryCommand),
						_jsonConverter.SerializeObject(changeLogDirectoryCommandParameter), cancellationToken).ConfigureAwait(false);

					var signInProperties = LogHelper.GetSigninProperties(authResult.User.DomainId, authResult.User.InterviewerId, _parameter.UserName, _parameter.DomainName);
					_logger.Information("SignInCommand Properties: {" + signInProperties + "}");
					
					// On every successful sign-in the cache is stopped first and then initialised
					// again, in that order.
					await _cmdletInvoker.StopInterviewsCacheAsync(cancellationToken).ConfigureAwait(false);

					await _cmdletInvoker.InitializeInterviewsCacheAsync(cancellationToken).ConfigureAwait(false);

					_environmentFuncs.ClearWebCache();
				}
				onComplete(CreateCommandResultFromAuthStatus(authResult.Status));
			}
			catch (System.Exception e)
			{
				_logger.Error(e.Message);
				// No connection to server is most common error while trying to sign-in this way and we do not log any crash
				onComplete(CreateCommandResultFromAuthStatus(AuthenticationStatus.ErrorServer));
			}
		}

		/// <summary>
		/// Wraps the status. Because of the StringEnumConverter on SignInCommandData, the status
		/// serialises as its enum name, for example "ErrorServer", rather than as a number.
		/// </summary>
		private static CommandResult<SignInCommandData> CreateCommandResultFromAuthStatus(AuthenticationStatus authStatus)
		{
			return new CommandResult<SignInCommandData>(new SignInCommandData { AuthenticationResult = authStatus});
		}

		#endregion
	}

	public class SignInCommandData
	{
		/// <summary>
		/// Makes the authentication status serialise as the enum member's name instead of its
		/// integer value.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public AuthenticationStatus AuthenticationResult { get; set; }
	}
}
