/*
 * Bound as a singleton IVariableTableFactory, it creates each variable table through the
 * dependency resolver. The variable definitions are injected as the argument named
 * variableDefinitions. The factory holds only the resolver, so it keeps no state per table.
 */
using System.Collections.Generic;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof (IVariableTableFactory), Behavior = BindingBehavior.Singleton)]
    internal class VariableTableFactory : IVariableTableFactory
    {
        readonly IDependencyResolver _dependencyResolver;

        public VariableTableFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        public IVariableTable CreateVariableTable(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            // The string key names the argument to inject, so it has to correspond to the
            // parameter that the IVariableTable implementation receives.
            var variableTable = _dependencyResolver.ResolveWithInjectedArgument<IVariableTable>("variableDefinitions", variableDefinitions);
            return variableTable;
        }
    }
}
