/*
 * Reads a save instruction attached to the block that contains it. It records that parent as
 * Source, plus any enclosing question and form item, then reads the target variable reference and
 * its array index. When a data map is being generated and the parent is a response block, it also
 * flags that response with SaveAnswer.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Save)]
    internal class SaveBlock : BlockBase, ISaveBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Save;
            }
        }
        #region Properties

        public IBlock Source { get; private set; }

        public IQuestionBlock Question { get; private set; }

        public IFormItemBlock FormItem { get; private set; }

        public IVariableReferenceArgument VariableReference { get; private set; }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The parent element must already be linked when contents are read, since Source is
            // taken from it.
            Source = Parent.Element;

            if (IsGeneratingDataMap && Source is ResponseBlock responseBlock)
            {
                responseBlock.Options |= QuestionnaireItemOptions.SaveAnswer;
            }

            this.Question = this.FindTypedParent<IQuestionBlock>();
            this.FormItem = this.FindTypedParent<IFormItemBlock>();
            // The argument must be a variable reference, or the cast throws. Its array index
            // follows it in the stream, and the result of LoadArrayIndex is what gets stored.
            this.VariableReference = ((IVariableReferenceArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory)).LoadArrayIndex(this, reader, argumentFactory, blockFactory);
        }

        #endregion
    }
}
