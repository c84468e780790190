/*
 * Argument wrapping a compound text block. LoadFrom checks all four parameters for null, then
 * builds the block from the stream in the loading parent's document, with no parent element.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.TextBlock)]
    internal class TextBlockArgument : ITextBlockArgument
    {
        #region Properties
        
        public ICompoundBlock TextBlock { get; set; }
        public ArgumentType ArgumentType { get { return ArgumentType.TextBlock; } }

        #endregion
        #region Public

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(loadingParent, "loadingParent");
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNull(blockFactory, "blockFactory");
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

            // The created block must be compound, or the cast throws an InvalidCastException.
            this.TextBlock = (ICompoundBlock)blockFactory.CreateBlockFromReader(loadingParent.Document, null, reader);
        }

        #endregion
    }
}
