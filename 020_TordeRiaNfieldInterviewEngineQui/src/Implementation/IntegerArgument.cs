/*
 * An argument holding one 32-bit integer read by LoadFrom.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [ArgumentDefinition(ArgumentType.Integer)]
    internal class IntegerArgument : IIntegerArgument
    {
        /// <summary>
        /// The internal setter lets code in this assembly set the value without reading it from a
        /// stream.
        /// </summary>
        public int Value { get; internal set; }

        public ArgumentType ArgumentType
        {
            get { return ArgumentType.Integer; }
        }

        public void LoadFrom(IDocumentElement<IBlock> documentElement, IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            Value = reader.ReadInt32();
        }

    }
}
