/*
 * Routes commands to their implementations. The constructor scans this assembly for classes marked
 * with CommandDefinitionAttribute and records each name, async flag and type. Callers dispatch
 * either by name, where the result is returned directly or sent to ICommandPlugin under a callback
 * id, or by type, where the caller's own callback gets the result. Each path resolves the command
 * instance, deserializes the JSON parameters into the command's ParameterType, logs the call and
 * invokes Execute or ExecuteAsync. Name-based paths catch exceptions raised by the command and
 * turn them into Error results, while type-based paths let exceptions propagate.
 */
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Plugins;

using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Logging;
using TordeRia.Reflection;

using Serilog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Commands
{
    [Binding(typeof(ICommandProcessor), Behavior = BindingBehavior.Shared)]
    public sealed class CommandProcessor : ICommandProcessor
    {
        private readonly IDependencyResolver _dependencyResolver;
        private readonly IJsonConverter _jsonConverter;
        private readonly ILogger _log;

        /// <summary>
        /// Filled once in the constructor and only read afterwards. Lookups take the first match in
        /// scan order, so a duplicate name or type hides any later entry.
        /// </summary>
        internal readonly IList<CommandDefinition> _commandDefinitions = new List<CommandDefinition>();

        public CommandProcessor(IDependencyResolver dependencyResolver, IAssemblyScanner assemblyScanner, IJsonConverter jsonConverter, ILogger log)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(assemblyScanner, "assemblyScanner");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(log, "log");

            _dependencyResolver = dependencyResolver;
            _jsonConverter = jsonConverter;
            _log = log.ForContext(GetType());

            // Only the assembly that contains CommandProcessor is scanned, so command classes
            // defined in other assemblies are never registered.
            assemblyScanner.ScanAllClassAttributes<CommandDefinitionAttribute>(GetType().Assembly,
                (attribute, type) => _commandDefinitions.Add(new CommandDefinition
                {
                    Name = attribute.Name,
                    IsAsync = attribute.IsAsync,
                    Type = type
                }));
        }

        /// <summary>
        /// Entry point by name. An unknown name gives an Error result, before the cancellation
        /// check runs.
        /// </summary>
        public async Task<CommandResult> ProcessCommandAsync(string commandName, string commandParameters, string callbackId, CancellationToken cancellationToken)
        {
            CommandDefinition commandDefinition = GetCommandDefinition(commandName);
            if (commandDefinition == null)
            {
                _log.WithCustomProperty("commandName", commandName).Error("Unknown command");
                return new CommandResult(new CommandStatus(CommandStatusCode.Error, "Unknown command: " + commandName));
            }

            // Cancellation is checked only once, here, after the name lookup; after dispatch the
            // token reaches asynchronous commands only.
            if (cancellationToken.IsCancellationRequested)
            {
                return CommandResult.Cancel;
            }

            // The synchronous branch is not awaited, so for those commands the whole call
            // completes on the calling thread.
            return commandDefinition.IsAsync
                ? await ProcessAsynchronousCommand(commandName, commandParameters, callbackId, GetAsyncCommand(commandDefinition.Type), cancellationToken).ConfigureAwait(false)
                : ProcessSynchronousCommand(commandName, commandParameters, callbackId, GetCommand(commandDefinition.Type));
        }

        /// <summary>
        /// Passes a null callback, which becomes the onComplete the command receives.
        /// </summary>
        public async Task<CommandResult> ProcessCommandAsync(Type commandType, string commandParameters, CancellationToken cancellationToken)
        {
            return await ProcessCommandAsync(commandType, commandParameters, null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the name-based entry, this path has no cancellation check and no exception
        /// handling. First throws InvalidOperationException when the scan did not register
        /// commandType.
        /// </summary>
        public async Task<CommandResult> ProcessCommandAsync(Type commandType, string commandParameters, Action<CommandResult> callback, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(commandType, "commandType");

            return GetCommandDefinition(commandType).IsAsync
                ? await ProcessAsynchronousCommand(commandType, commandParameters, callback, cancellationToken).ConfigureAwait(false)
                : ProcesSynchronousCommand(commandType, commandParameters, callback);
        }

        public async Task<CommandResult> ProcessCommandAsync(Type commandType, CancellationToken cancellationToken)
        {
            return await ProcessCommandAsync(commandType, null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The plugin is resolved at each completion rather than once in the constructor, and it
        /// receives the result together with the caller's callback id.
        /// </summary>
        private void OnCommandCompleted(string callbackId, CommandResult result)
        {
            _dependencyResolver.Resolve<ICommandPlugin>().SetResult(result, callbackId);
        }

        private void LogInvocation(string commandName, CommandParameterBase parameters)
        {
            LogInfoParameters(commandName, parameters);
        }

        private CommandDefinition GetCommandDefinition(string commandName)
        {
            // Matches ordinally and ignores case, so "createaddress" finds the command registered
            // as CreateAddress. A null name makes Equals false for every entry, and the result is
            // null.
            return _commandDefinitions.FirstOrDefault(d => d.Name.Equals(commandName, StringComparison.OrdinalIgnoreCase));
        }

        private CommandDefinition GetCommandDefinition(Type type)
        {
            // Requires exact type equality, so a base or derived type of a registered command does
            // not match.
            return _commandDefinitions.First(d => d.Type.Equals(type));
        }

        private CommandBase GetCommand(Type commandType)
        {
            // Resolves by the concrete type and returns it as CommandBase, which relies on the
            // attribute's async flag agreeing with the class's base type.
            return _dependencyResolver.Resolve<CommandBase>(commandType);
        }

        private CommandBaseAsync GetAsyncCommand(Type commandType)
        {
            return _dependencyResolver.Resolve<CommandBaseAsync>(commandType);
        }

        private CommandParameterBase GetCommandParameter(Type commandParameterType, string commandParameters)
        {
            CommandParameterBase commandParameter = null;

            // A null parameter type (parameterless commands) or a null or empty JSON string leaves
            // the parameter null, and the null check in CommandBase<TParameter> then rejects it
            // for typed commands.
            if (commandParameterType != null && !string.IsNullOrEmpty(commandParameters))
            {
                commandParameter = (CommandParameterBase) _jsonConverter.DeserializeObject(commandParameters, commandParameterType);
            }

            return commandParameter;
        }

        /// <summary>
        /// Name-based synchronous path: what the caller gets depends on whether a callback id was
        /// given.
        /// </summary>
        private CommandResult ProcessSynchronousCommand(string commandName, string commandParameters, string callbackId, CommandBase command)
        {
            // Stays Empty, with status Unknown, if the command does not call onComplete before
            // Execute returns.
            var result = CommandResult.Empty;
            // Deserialization runs before the try block, so malformed JSON propagates to the
            // caller instead of becoming an Error result.
            var cmdParameter = GetCommandParameter(command.ParameterType, commandParameters);

            LogInvocation(commandName, cmdParameter);

            try
            {
                // Without a callback id, the result captured from onComplete is what this method
                // returns.
                if (string.IsNullOrEmpty(callbackId))
                {
                    command.Execute(cmdParameter, commandResult => result = commandResult);
                }
                else
                {
                    // With a callback id, results go to the plugin through OnCommandCompleted. The
                    // inner catch only logs, so exceptions from Execute never reach the outer
                    // catch, and the caller gets Ok.
                    try
                    {
                        command.Execute(cmdParameter, delegate(CommandResult commandResult)
                            {
                                _log
                                    .WithCustomProperty("commandName", commandName)
                                    .WithCustomProperty("commandResult", commandResult.Status.Message)
                                    .WithCustomProperty("commandResultCode", commandResult.Status.StatusCode)
                                    .Debug("Command completed");
                                OnCommandCompleted(callbackId, commandResult);

                            });
                    }
                    catch (Exception ex)
                    {
                        _log.WithCustomProperty("commandName", commandName).Error(ex, "Exception while handling the command");
                    }

                    // Set after the inner try whether Execute succeeded or threw, telling the
                    // caller only that dispatch happened.
                    result = CommandResult.Ok;
                }
            }
            catch (Exception ex)
            {
                // Reached only from the branch without a callback id, and the exception message
                // becomes the Error status text.
                _log.WithCustomProperty("commandName", commandName).Error(ex, "Exception while handling command");
                result = new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message));
            }

            return result;
        }


     
        /// <summary>
        /// Type-based synchronous path with no try/catch: failures in resolution, deserialization
        /// or Execute reach the caller. Otherwise it returns Ok whatever the command reports
        /// through the callback.
        /// </summary>
        private CommandResult ProcesSynchronousCommand(Type commandType, string commandParameters, Action<CommandResult> callback)
        {
            CommandBase command = GetCommand(commandType);

            var parameter = GetCommandParameter(command.ParameterType, commandParameters);

            LogInvocation(commandType.Name, parameter);

            command.Execute(parameter, callback);

            return CommandResult.Ok;
        }

        /// <summary>
        /// Same flow as ProcessSynchronousCommand, but it awaits ExecuteAsync and passes the
        /// cancellation token along.
        /// </summary>
        private async Task<CommandResult> ProcessAsynchronousCommand(string commandName, string commandParameters, string callbackId, CommandBaseAsync command, CancellationToken cancellationToken)
        {
            var result = CommandResult.Empty;
            var cmdParameter = GetCommandParameter(command.ParameterType, commandParameters);

            LogInvocation(commandName, cmdParameter);

            try
            {
                if (string.IsNullOrEmpty(callbackId))
                {
                    // The result is whatever the lambda last captured when the task finishes, and
                    // stays Empty if onComplete was not called by then.
                    await command.ExecuteAsync(cmdParameter, commandResult => result = commandResult, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    try
                    {
                        await command.ExecuteAsync(cmdParameter,
                            delegate(CommandResult commandResult)
                                {
                                    _log
                                        .WithCustomProperty("commandName", commandName)
                                        .WithCustomProperty("commandResult", commandResult.Status.Message)
                                        .WithCustomProperty("commandResultCode", commandResult.Status.StatusCode)
                                        .Debug("Command completed");
                                    OnCommandCompleted(callbackId, commandResult);
                                }
                            , cancellationToken)
                                .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _log.WithCustomProperty("commandName", commandName).Error(ex, "Exception while handling the command");
                    }
                    // Returned once the awaited task ends, even when it faulted and the fault was
                    // only logged above.
                    result = CommandResult.Ok;
                }
            }
            catch (Exception ex)
            {
                _log.WithCustomProperty("commandName", commandName).Error(ex, "Exception while handling command");
                result = new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message));
            }


            return result;
        }

        /// <summary>
        /// Like the synchronous type path, there is no exception handling, and Ok is returned as
        /// soon as the task completes.
        /// </summary>
        private async Task<CommandResult> ProcessAsynchronousCommand(Type commandType, string commandParameters, Action<CommandResult> callback, CancellationToken cancellationToken)
        {
            CommandBaseAsync command = GetAsyncCommand(commandType);
            CommandParameterBase cmdParameter = GetCommandParameter(command.ParameterType, commandParameters);

            LogInvocation(commandType.Name, cmdParameter);

            await command.ExecuteAsync(cmdParameter, callback, cancellationToken).ConfigureAwait(false);

            return CommandResult.Ok;
        }

        private void LogInfoParameters(string commandName, CommandParameterBase parameters)
        {
            if (parameters == null)
            {
                // The doubled braces in the interpolated string put literal braces around the
                // name; for example, CreateAddress gives "Executing command {CreateAddress}".
                _log.Information($"Executing command {{{commandName}}}");
            }
            else
            {
                // The parameters object is rendered through its ToString inside the same literal
                // braces.
                _log.Information($"Executing command {{{commandName}}} with parameters : {{{parameters}}}");
            }
        }
    }
}
