/*
 * Reads a block that refers to a document by a relative file name, given as one text-block
 * argument. The argument is cast directly, so any other argument type throws an
 * InvalidCastException.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.ShowDocument)]
    internal class ShowDocumentBlock : CompoundBlockBase, IShowDocumentBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.ShowDocument;
            }
        }

        #region Properties

        public ITextBlockArgument RelativeFileNameArgument { get; protected set; }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            this.RelativeFileNameArgument = (ITextBlockArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }

        #endregion
    }
}
