/*
 * Maps command names to command types and runs those commands. The constructor scans this assembly
 * for CommandDefinitionAttribute and records each name with its type. ProcessCommand then resolves
 * the command through the dependency resolver, deserializes the JSON parameter text into the
 * command's parameter type and calls Execute. With a callback id the command runs on a task and
 * its result goes to ICommandPlugin.SetResult later; without one the result is returned directly.
 * The Type overloads skip the name lookup and pass no completion callback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Plugins;
using TordeRia.Json;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Reflection;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [Binding(typeof(ICommandProcessor), Behavior = BindingBehavior.Singleton)]
    public sealed class CommandProcessor : ICommandProcessor
    {
        private readonly IDependencyResolver _dependencyResolver;
        private readonly IJsonConverter _jsonConverter;
        private readonly ILogger _log;

        /// <summary>
        /// Filled once in the constructor and read afterwards only by the name-based
        /// ProcessCommand.
        /// </summary>
        internal readonly IDictionary<string, Type> _commandNames = new Dictionary<string, Type>();

        public CommandProcessor(IDependencyResolver dependencyResolver, IAssemblyScanner assemblyScanner, IJsonConverter jsonConverter, ILogger log)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(assemblyScanner, "assemblyScanner");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(log, "log");

            _dependencyResolver = dependencyResolver;
            _jsonConverter = jsonConverter;
            _log = log.ForContext(GetType());
            // Dictionary.Add throws ArgumentException when two commands declare the same name, so
            // a duplicate name makes construction fail.
            assemblyScanner.ScanAllClassAttributes<CommandDefinitionAttribute>(GetType().Assembly, (attribute, type) =>
            {
                _commandNames.Add(attribute.Name, type);
            });
        }

        private void OnCommandCompleted(string callbackId, CommandResult result)
        {
            // The plugin is resolved on each completion and receives the result tagged with the
            // caller's callback id.
            var pluginUi = _dependencyResolver.Resolve<ICommandPlugin>();
            pluginUi.SetResult(result, callbackId);
        }

        public CommandResult ProcessCommand(string commandName, string commandParameters, string callbackId)
        {
            // Stays Empty, whose status code is Unknown, if a synchronous command returns without
            // calling onComplete.
            var commandResult = CommandResult.Empty;
            // The lookup and deserialization run before the try. An unknown name
            // (KeyNotFoundException from the dictionary indexer) or parameter text that fails to
            // parse therefore reaches the caller instead of becoming a ServerError result.
            var command = GetCommand(commandName);
            var commandParameter = GetCommandParameter(command.ParameterType, commandParameters);

            LogInvocation(commandName, commandParameter);

            try
            {
                if (string.IsNullOrEmpty(callbackId))
                {
                    // Synchronous path: the lambda stores the command's reported result in the
                    // local that is returned below.
                    command.Execute(commandParameter, result => commandResult = result);
                }
                else
                {
                    // Asynchronous path: exceptions thrown inside the task do not reach the catch
                    // below. The OnlyOnFaulted continuation logs them instead.
                    Task.Factory.StartNew(() => command.Execute(commandParameter,
                        result =>
                        {
                            _log.WithCustomProperty("CommandName", commandName)
                                .WithCustomProperty("commandResult", result.Status.Message)
                                .WithCustomProperty("commandResultCode", result.Status.StatusCode)
                                .Debug("Command completed");
                            OnCommandCompleted(callbackId, result);
                        })).ContinueWith(previousTask => _log.WithCustomProperty("CommandName", commandName).Error(previousTask.Exception, "Exception while handling the command"), TaskContinuationOptions.OnlyOnFaulted);

                    // The caller gets Ok as soon as the task starts, and the command's real result
                    // arrives later through OnCommandCompleted.
                    commandResult = CommandResult.Ok;
                }
            }
            catch (Exception ex)
            {
                _log.WithCustomProperty("CommandName", commandName).Error(ex, "Exception while handling command");
                // Exceptions from a synchronous Execute, or from starting the task, become a
                // ServerError result that carries the exception message.
                commandResult = new CommandResult(new CommandStatus(CommandStatusCode.ServerError, ex.Message));
            }

            return commandResult;
        }

        public CommandResult ProcessCommand(Type commandType, string commandParameters)
        {
            Ensure.ArgumentNotNull(commandType, "commandType");

            var command = GetCommand(commandType);
            var commandParameter = GetCommandParameter(command.ParameterType, commandParameters);

            LogInvocation(commandType.Name, commandParameter);

            // No completion callback is passed, so the Ok returned here only shows that Execute
            // returned without throwing.
            command.Execute(commandParameter, null);

            return CommandResult.Ok;
        }

        public CommandResult ProcessCommand(Type commandType)
        {
            return ProcessCommand(commandType, null);
        }


        private void LogInvocation(string commandName, CommandParameterBase parameters)
        {
            // A null parameter object or a null ToString gives an empty string, so the logged
            // property is never null.
            var parametersString = (parameters != null ? parameters.ToString() : null) ?? string.Empty;
            _log.WithCustomProperty("CommandName", commandName).WithCustomProperty("Parameters", parametersString.IsNullOrEmpty() ? string.Empty : parametersString).Verbose("Executing command");
        }

        private CommandBase GetCommand(Type commandType)
        {
            return _dependencyResolver.Resolve<CommandBase>(commandType);
        }

        private CommandBase GetCommand(string commandName)
        {
            // Throws KeyNotFoundException for a name that no scanned command declared.
            return GetCommand(_commandNames[commandName]);
        }

        private CommandParameterBase GetCommandParameter(Type commandParameterType, string commandParameters)
        {
            CommandParameterBase commandParameter = null;

            // Returns null when the command takes no parameters (ParameterType is null) or when no
            // JSON text was supplied. For example, ProcessCommand(Type) passes null text.
            if (commandParameterType != null && !string.IsNullOrEmpty(commandParameters))
            {
                commandParameter = (CommandParameterBase) _jsonConverter.DeserializeObject(commandParameters, commandParameterType);
            }

            return commandParameter;
        }
    }
}
