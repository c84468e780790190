/*
 * Argument carrying a double, set either through the constructor or by LoadFrom reading it from
 * the stream.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.Float)]
    internal class FloatArgument : IFloatArgument
    {
        public FloatArgument(double value)
        {
            Value = value;
        }

        /// <summary>
        /// The parameterless constructor starts Value at 0, which LoadFrom then overwrites.
        /// </summary>
        internal FloatArgument()
            : this(0d)
        {
        }

        public double Value { get; private set; }

        public ArgumentType ArgumentType
        {
            get { return ArgumentType.Float; }
        }

        public void LoadFrom(IDocumentElement<IBlock> documentElement,
            Stream reader,
            IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Only the number is read; the document element and the factories go unused.
            this.Value = reader.ReadDouble();
        }
    }
}
