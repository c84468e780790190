/*
 * Builds argument objects from a binary stream. At construction it scans its own assembly for
 * classes that carry ArgumentDefinitionAttribute. It maps each ArgumentType to a callback that
 * resolves that class through the dependency resolver, so each call yields whatever the resolver
 * returns for it. To read an argument, it takes one type byte, creates the matching argument, and
 * then lets that argument load its own payload from the same reader.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.StructuredDocuments;
using TordeRia.Reflection;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [Binding(typeof(IArgumentFactory), Behavior = BindingBehavior.Singleton)]
    internal class ArgumentFactory : IArgumentFactory
    {
        internal readonly IDictionary<ArgumentType, FuncCallback<IArgument>> 
            _creators = new Dictionary< ArgumentType, FuncCallback<IArgument>>();

        public ArgumentFactory(IDependencyResolver dependencyResolver, IAssemblyScanner assemblyScanner)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(assemblyScanner, "assemblyScanner");
            
            // If two classes declare the same ArgumentType, Dictionary.Add throws here and
            // construction of the factory fails.
            assemblyScanner.ScanAllClassAttributes(
                GetType().Assembly,
                (ArgumentDefinitionAttribute attribute, Type type) => _creators.Add(
                    attribute.ArgumentType,
                    () => dependencyResolver.Resolve<IArgument>(type)
                )
            );
        }

        #region IArgumentFactory Members

        public IArgument CreateArgumentFromReader ( IDocumentElement<IBlock> loadingParent, IStreamReader reader )
        {
            Ensure.ArgumentNotNull ( reader, "reader" );
            // The one-byte type tag is followed directly by the argument's payload, which LoadFrom
            // consumes from the same reader.
            var argumentType = (ArgumentType)reader.ReadByte ();
            IArgument argument = CreateArgumentFor ( argumentType );
            argument.LoadFrom ( loadingParent, reader );
            return argument;
        }

        public IArgument CreateArgumentFor ( ArgumentType argumentType )
        {
            // An ArgumentType with no registered class throws KeyNotFoundException. Unlike block
            // creation, there is no fallback here.
            return _creators [ argumentType ] ();
        }

        #endregion
    }
}
