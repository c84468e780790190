/*
 * Argument of type Command that holds one expression operator read from the stream.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.Command)]
    internal class CommandArgument : ICommandArgument
    {
        #region ICommandArgument Members

        public ArgumentType ArgumentType
        {
            get { return ArgumentType.Command; }
        }

        public ExpressionOperator ExpressionOperator { get; internal set; }   

        #endregion

        #region IArgument Members

        public void LoadFrom(IDocumentElement<IBlock> documentElement, IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // The value is read as a 32-bit integer and cast without a range check, and the parent
            // element is ignored.
            ExpressionOperator = (ExpressionOperator) reader.ReadInt32();
        }

        #endregion
    }
}
