/*
 * Resolves cmdlets by name and runs them, with or without a typed result. A name is mapped to a
 * type in this assembly through its CmdletDefinition attribute, and that mapping is cached. The
 * cmdlet and its parameters object come from the dependency resolver. When the cmdlet declares a
 * parameters type, the raw parameters are passed through Initialize before execution; otherwise
 * Execute receives null.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using CmdletParameters;
    using Commands.Cmdlets;
    using TordeRia.Logging;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using Serilog;

    /// <summary>
    /// Bound as a singleton, so one name-to-type cache is shared by every caller.
    /// </summary>
    [Binding(typeof(ICmdletInvoker), Behavior = BindingBehavior.Singleton)]
    internal class CmdletInvoker : ICmdletInvoker
    {
        private readonly ILogger _log;
        private readonly IDependencyResolver _resolver;
        /// <summary>
        /// Cache from cmdlet name to implementing type. It is only added to, never cleared.
        /// </summary>
        private readonly ConcurrentDictionary<string, Type> _commandTypes = new ConcurrentDictionary<string, Type>();

        public CmdletInvoker(ILogger log, IDependencyResolver resolver)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(resolver, "resolver");

            _log = log.ForContext(GetType());
            _resolver = resolver;
        }

        public void InvokeCmdlet(string cmdletName)
        {
            this.InvokeCmdlet(cmdletName, null);
        }

        public void InvokeCmdlet(string cmdletName, object parameters)
        {
            Type cmdletType = GetCmdletType(cmdletName);
            // A fresh cmdlet is resolved on each call; only its type is cached.
            var cmdlet = _resolver.Resolve<ICmdlet>(cmdletType);
            Type paramsType = cmdlet.ParametersType;
            // A null ParametersType means the cmdlet takes nothing, and any parameters passed in
            // are ignored.
            if (paramsType == null)
            {
                // No parameters for execute
                _log.WithCustomProperty("Commandlet", cmdletName).Verbose("Executing commandlet");
                cmdlet.Execute(null);
            }
            else
            {
                // Take parameters type and initialize with values conversion
                var p = _resolver.Resolve<CmdletParametersBase>(paramsType);
                p = p.Initialize(parameters);
                _log
                    .WithCustomProperty("Commandlet", cmdletName)
                    .WithCustomProperty("Parameters", p)
                    .Verbose("Executing commandlet with parameters");
                cmdlet.Execute(p);
            }
        }

        public T InvokeCmdletWithResult<T>(string cmdletName)
        {
            return this.InvokeCmdletWithResult<T>(cmdletName, null);
        }

        public T InvokeCmdletWithResult<T>(string cmdletName, object parameters)
        {
            Type cmdletType = GetCmdletType(cmdletName);
            // The cmdlet is resolved as ICmdletWithResult<T>, so T must match the result type that
            // cmdlet declares.
            var cmdlet = _resolver.Resolve<ICmdletWithResult<T>>(cmdletType);
            Type paramsType = cmdlet.ParametersType;
            if (paramsType == null)
            {
                // No parameters for execute
                _log.WithCustomProperty("Commandlet", cmdletName).Verbose("Executing commandlet");
                return cmdlet.Execute(null);
            }

            // Take parameters type and initialize with values conversion
            var p = _resolver.Resolve<CmdletParametersBase>(paramsType);
            p = p.Initialize(parameters);
            _log
                .WithCustomProperty("Commandlet", cmdletName)
                .WithCustomProperty("Parameters", p.ToString())
                .Verbose("Executing commandlet with parameters");
            return cmdlet.Execute(p);
        }

        /// <summary>
        /// Scans every type in this assembly the first time a name is requested; later calls read
        /// the cache.
        /// </summary>
        private Type GetCmdletType(string cmdletName)
        {
            if (_commandTypes.ContainsKey(cmdletName))
            {
                return _commandTypes[cmdletName];
            }

            // SingleOrDefault throws InvalidOperationException if two types declare the same
            // cmdlet name.
            Type type = GetType()
                .Assembly.GetTypes()
                .SingleOrDefault(
                    it => it.GetCustomAttributes(typeof(CmdletDefinitionAttribute)).Any(attr => ((CmdletDefinitionAttribute)attr).Cmdlet == cmdletName));

            if (type == null)
            {
                // An unknown name raises ArgumentException naming the cmdlet.
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown cmdlet: '{0}'", cmdletName), "cmdletName");
            }

            // TryAdd leaves an existing entry in place if another thread cached the same name
            // first.
            _commandTypes.TryAdd(cmdletName, type);
            return type;
        }
    }
}
