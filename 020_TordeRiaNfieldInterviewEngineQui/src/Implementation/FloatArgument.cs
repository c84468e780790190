/*
 * An argument holding one double-precision value, read by LoadFrom from the stream.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [ArgumentDefinition(ArgumentType.Float)]
    internal class FloatArgument : IFloatArgument
    {
        public double Value { get; private set; }

        public ArgumentType ArgumentType
        {
            get { return ArgumentType.Float; }
        }

        /// <summary>
        /// The document element is not used; only the reader supplies the value.
        /// </summary>
        public void LoadFrom(IDocumentElement<IBlock> documentElement, IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            Value = reader.ReadDouble();
        }

    }
}
