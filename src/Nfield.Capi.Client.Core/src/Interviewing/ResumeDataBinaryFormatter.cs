/*
 * Turns interview resume data to and from bytes with BinaryFormatter. When deserializing, an
 * optional list of type mappers is installed through a custom binder. The binder first redirects
 * types recorded under the older ".Monodroid" form of the interview engine assembly name to the
 * current engine assembly. It then tries each mapper in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Interviewing
{
	[Binding(typeof(TordeRia.Nfield.InterviewEngine.IBinaryFormatter), Behavior = BindingBehavior.Singleton)]
    class ResumeDataBinaryFormatter : TordeRia.Nfield.InterviewEngine.IBinaryFormatter
    {
        public object Deserialize(byte[] data, IEnumerable<Func<string, Type>> typeMappers)
        {
            var formatter = new BinaryFormatter();

            // Without mappers, the formatter binds types its default way and the custom binder is
            // not used.
            if (typeMappers != null)
            {
                formatter.Binder = new TypeConvertor(typeMappers);
            }
            
            using (var memoryStream = new MemoryStream(data))
            {
                return formatter.Deserialize(memoryStream);
            }
        }

        public byte[] Serialize(object objectToSerialize)
        {
            var formatter = new BinaryFormatter();

            using (var memoryStream = new MemoryStream())
            {
                formatter.Serialize(memoryStream, objectToSerialize);
                // ToArray returns the whole stream content regardless of the stream position.
                return memoryStream.ToArray();
            }
        }

        private class TypeConvertor : SerializationBinder 
        {
            private IList<Func<string, Type>> _typeMappers;
            private Assembly _interviewingAssembly;
            private string _oldInterviewingAssemblyName;

            public TypeConvertor(IEnumerable<Func<string, Type>> typeMappers)
            {
                _interviewingAssembly = typeof(TordeRia.Nfield.InterviewEngine.IEngine).Assembly;
                // For an engine assembly named E, data written under an assembly name starting
                // with "E.Monodroid" counts as old data.
                _oldInterviewingAssemblyName = _interviewingAssembly.GetName().Name + ".Monodroid";
                _typeMappers = typeMappers.ToList(); 
            }

            public override Type BindToType(string assemblyName, string typeName) 
            {
                Ensure.ArgumentNotNull(assemblyName, "assemblyName");

                // The check is an ordinal prefix match, so full names with version and culture
                // parts also match.
                if (assemblyName.StartsWith(_oldInterviewingAssemblyName, StringComparison.Ordinal))
                {
                    // Only handle old serialized Dotnet type data
                    var type = _interviewingAssembly.GetType(typeName);

                    if (type != null)
                    {
                        return type;
                    }
                }

                // Mappers are called in list order, and the lazy Select stops at the first
                // non-null type. When every mapper returns null, null is handed back to
                // BinaryFormatter.
                return _typeMappers.Select(m => m(typeName)).FirstOrDefault(t => t != null);
            }
        }
    }
}
