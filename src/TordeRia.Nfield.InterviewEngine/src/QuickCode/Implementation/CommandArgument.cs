/*
 * Argument holding one expression operator, read from the stream as a 32-bit integer.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.Command)]
    internal class CommandArgument : ICommandArgument
    {
        public ExpressionOperator ExpressionOperator { get; internal set; }
        public ArgumentType ArgumentType => ArgumentType.Command;

        public void LoadFrom(IDocumentElement<IBlock> documentElement, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // The enum cast does not check the value, so a number with no matching
            // ExpressionOperator member is stored unchanged.
            ExpressionOperator = (ExpressionOperator) reader.ReadInt32();
        }
    }
}
