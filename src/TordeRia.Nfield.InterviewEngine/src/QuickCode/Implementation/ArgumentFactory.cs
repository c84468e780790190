/*
 * Builds argument objects from a numeric type tag. On construction it scans the assembly for
 * classes marked with ArgumentDefinitionAttribute and compiles a parameterless constructor call
 * for each, keyed by argument type. CreateArgumentFromReader reads one byte as the type and
 * creates the matching argument. The argument then reads its own payload from the same stream, and
 * gets this factory too, so it can read nested arguments the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;

using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Reflection;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [Binding(typeof (IArgumentFactory), Behavior = BindingBehavior.Singleton)]
    internal class ArgumentFactory : IArgumentFactory
    {
        private readonly IDictionary<ArgumentType, Func<IArgument>> _creators;

        public ArgumentFactory(IClassScanner classScanner)
        {
            Ensure.ArgumentNotNull(classScanner, "classScanner");

            _creators = new Dictionary<ArgumentType, Func<IArgument>>();
            classScanner.ScanAllClassAttributes<ArgumentDefinitionAttribute>(RegisterAndAdd);
        }

        private void RegisterAndAdd(ArgumentDefinitionAttribute attribute, Type type)
        {
            // Dictionary.Add throws if two classes declare the same argument type, and
            // Expression.New needs the type to have a parameterless constructor.
            _creators.Add(attribute.ArgumentType, System.Linq.Expressions.Expression.Lambda<Func<IArgument>>(System.Linq.Expressions.Expression.New(type)).Compile());
        }

        public IArgument CreateArgumentFor(ArgumentType argumentType)
        {
           // An unregistered argument type throws KeyNotFoundException here, whereas the block
           // factory substitutes a NullBlock for unknown block types.
           return _creators[argumentType]();
        }

        public IArgument CreateArgumentFromReader(IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            var argumentType = (ArgumentType) reader.ReadByte();
            var argument = CreateArgumentFor(argumentType);
            argument.LoadFrom(loadingParent, reader, blockFactory, this);
            return argument;
        }
    }
}
