/*
 * Runs cmdlets by name. A name is mapped to the one type in this assembly whose CmdletDefinition
 * attribute carries it, and the result is cached. That type is resolved as a plain, async,
 * result-returning or async result-returning cmdlet. When the cmdlet declares a parameters type,
 * an instance of that type is resolved and initialized from the caller's value before execution;
 * otherwise the cmdlet runs with null. Async variants hand the caller's cancellation token to the
 * cmdlet first, and every run is logged at information level.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Extensions;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Bound as a singleton, so the name-to-type cache below is shared by every caller that
    /// receives this instance through injection.
    /// </summary>
    [Binding(typeof(ICmdletInvoker), Behavior = BindingBehavior.Singleton)]
    internal class CmdletInvoker : ICmdletInvoker
    {
        private readonly ILogger _log;
        private readonly IDependencyResolver _resolver;
        /// <summary>
        /// Scanned once in the constructor; cmdlets are only found among the loadable types of the
        /// assembly that holds this class.
        /// </summary>
        private readonly IEnumerable<Type> _assemblyTypes;
        /// <summary>
        /// Thread-safe cache from cmdlet name to type. Only names that resolved to a type are
        /// stored, so an unknown name is rescanned and fails on every call.
        /// </summary>
        private readonly ConcurrentDictionary<string, Type> _commandTypes = new ConcurrentDictionary<string, Type>();

        public CmdletInvoker(ILogger log, IDependencyResolver resolver)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(resolver, nameof(resolver));

            _log = log.ForContext(GetType());
            _resolver = resolver;
            _assemblyTypes = GetType().Assembly.GetLoadableTypes();
        }

        /// <summary>
        /// Same as the overload below with null parameters.
        /// </summary>
        public void InvokeCmdlet(string cmdletName)
        {
            InvokeCmdlet(cmdletName, null);
        }

        public void InvokeCmdlet(string cmdletName, object parameters)
        {
            var commandType = GetCmdletType(cmdletName);
            var cmdlet = _resolver.Resolve<ICmdlet>(commandType);

            var parametersType = cmdlet.ParametersType;
            // With no parameters type, the caller's parameters are ignored and Execute receives
            // null.
            if (parametersType == null)
            {
                LogInfo(cmdletName);
                cmdlet.Execute(null);
                return;
            }

            // The parameters object is resolved by its type, and the value returned by Initialize,
            // filled from the caller's parameters, is what the cmdlet receives.
            var parametersObject = _resolver.Resolve<CmdletParametersBase>(parametersType)
                .Initialize(parameters);

            LogInfoParameters(cmdletName, parametersObject);
            cmdlet.Execute(parametersObject);
        }

        public async Task InvokeCmdletAsync(string cmdletName, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the continuation run on any thread rather than on the
            // caller's captured context.
            await InvokeCmdletAsync(cmdletName, null, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task InvokeCmdletAsync(string cmdletName, object parameters, CancellationToken cancellationToken)
        {
            var commandType = GetCmdletType(cmdletName);
            var cmdlet = _resolver.Resolve<ICmdletAsync>(commandType);
            // The token is set on the cmdlet before ExecuteAsync, so it is already in place when
            // execution begins.
            cmdlet.CancellationToken = cancellationToken;

            var parametersType = cmdlet.ParametersType;
            if (parametersType == null)
            {
                LogInfo(cmdletName);
                await cmdlet.ExecuteAsync(null)
                    .ConfigureAwait(continueOnCapturedContext: false);
                return;
            }

            var parametersObject = _resolver.Resolve<CmdletParametersBase>(parametersType)
                .Initialize(parameters);

            LogInfoParameters(cmdletName, parametersObject);
            await cmdlet.ExecuteAsync(parametersObject)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public T InvokeCmdletWithResult<T>(string cmdletName)
        {
            return InvokeCmdletWithResult<T>(cmdletName, null);
        }

        public T InvokeCmdletWithResult<T>(string cmdletName, object parameters)
        {
            var commandType = GetCmdletType(cmdletName);
            var requestHandlers = _resolver.Resolve<ICmdletWithResult<T>>(commandType);

            var parametersType = requestHandlers.ParametersType;
            if (parametersType == null)
            {
                LogInfo(cmdletName);
                // The result of Execute is returned unchanged to the caller, here and in the
                // parameterised path below.
                return requestHandlers.Execute(null);
            }

            var parametersObject = _resolver.Resolve<CmdletParametersBase>(parametersType)
                .Initialize(parameters);

            LogInfoParameters(cmdletName, parametersObject);
            return requestHandlers.Execute(parametersObject);
        }

        public async Task<T> InvokeCmdletWithResultAsync<T>(string cmdletName, CancellationToken cancellationToken)
        {
            return await InvokeCmdletWithResultAsync<T>(cmdletName, null, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Not marked async: the task from ExecuteAsync is returned directly. An unknown cmdlet
        /// name therefore throws ArgumentException synchronously from this call, whereas through
        /// the overload above the exception surfaces when its task is awaited.
        /// </summary>
        public Task<T> InvokeCmdletWithResultAsync<T>(string cmdletName, object parameters, CancellationToken cancellationToken)
        {
            var commandType = GetCmdletType(cmdletName);
            var requestHandlers = _resolver.Resolve<ICmdletWithResultAsync<T>>(commandType);
            requestHandlers.CancellationToken = cancellationToken;

            var parametersType = requestHandlers.ParametersType;
            if (parametersType == null)
            {
                LogInfo(cmdletName);
                return requestHandlers.ExecuteAsync(null);
            }

            var parametersObject = _resolver.Resolve<CmdletParametersBase>(parametersType)
                .Initialize(parameters);

            LogInfoParameters(cmdletName, parametersObject);
            return requestHandlers.ExecuteAsync(parametersObject);
        }

        /// <summary>
        /// Looks in the cache first. On a miss, every loadable type is scanned for a
        /// CmdletDefinition attribute whose Cmdlet equals the name, compared exactly and
        /// case-sensitively.
        /// </summary>
        private Type GetCmdletType(string cmdletName)
        {
            if (_commandTypes.ContainsKey(cmdletName))
            {
                return _commandTypes[cmdletName];
            }

            // SingleOrDefault throws InvalidOperationException when more than one type carries the
            // same cmdlet name, and returns null when none does.
            var cmdletType = _assemblyTypes.SingleOrDefault(type => type
                .GetCustomAttributes(typeof(CmdletDefinitionAttribute))
                .Any(attr => ((CmdletDefinitionAttribute)attr).Cmdlet == cmdletName));
            if (cmdletType == null)
            {
                // Unknown names end here with an ArgumentException naming the cmdlet, e.g.
                // "Unknown cmdlet: 'Foo'".
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown cmdlet: '{0}'", cmdletName),
                    nameof(cmdletName));
            }

            // TryAdd leaves an existing entry in place if another thread added the same name
            // meanwhile; both scans find the same type.
            _commandTypes.TryAdd(cmdletName, cmdletType);

            return cmdletType;
        }

        private void LogInfoParameters(string cmdletName, CmdletParametersBase parameters)
        {
            // The triple braces put literal braces around the interpolated values. For example, a
            // cmdlet named Foo logs "Executing commandlet {Foo} with parameters : {...}", with the
            // parameters object's string form inside the second pair.
            _log.Information($"Executing commandlet {{{cmdletName}}} with parameters : {{{parameters}}}");
        }
        private void LogInfo(string cmdletName)
        {
            _log.Information("Executing commandlet {" + cmdletName + "}:");
        }
    }
}
