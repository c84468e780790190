/*
 * Argument of undefined type; its LoadFrom reads nothing, so the stream position is left
 * unchanged.
 */
using System.IO;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.Undefined)]
    internal class UndefinedArgument : IArgument
    {
        #region IArgument Members

        public ArgumentType ArgumentType
        {
            get
            { 
                return ArgumentType.Undefined; 
            }
        }

        public void LoadFrom(IDocumentElement<IBlock> documentElement, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
        }

        #endregion
    }
}
