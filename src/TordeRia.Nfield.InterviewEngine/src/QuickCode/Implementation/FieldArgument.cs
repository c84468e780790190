/*
 * Argument that wraps an IField, which LoadFrom decodes from the stream through
 * Field.ReadFromStream.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.StructuredDocuments;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.Field)]
    internal class FieldArgument : IFieldArgument
    {
        public FieldArgument(IField field)
        {
            Field = field;
        }

        /// <summary>
        /// Used when the instance is created before loading; Field stays null until LoadFrom runs.
        /// </summary>
        internal FieldArgument()
            : this(null)
        {
        }

        public ArgumentType ArgumentType
        {
            get { return ArgumentType.Field; }
        }

        public void LoadFrom(IDocumentElement<IBlock> documentElement, Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
        {
            // The null check on reader happens inside ReadFromStream.
            Field = Implementation.Field.ReadFromStream(reader);
        }

        public IField Field { get; private set; }
    }
}
