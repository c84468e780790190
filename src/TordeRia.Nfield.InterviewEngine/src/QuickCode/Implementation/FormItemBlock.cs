/*
 * Form item inside a form. It records its position among the form items, reads an item definition
 * argument, and then reads nested constraint blocks as its children. Field, Options and
 * QuestionType are all taken from ItemDefinition.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.FormItem)]
    internal sealed class FormItemBlock : InputItemConstraintContainerBase, IFormItemBlock
    {
        public FormItemBlock()
        {
            // The value stays -1 when the block has no parent, or the parent has no children, at
            // the time it is read.
            IndexInForm = -1;
        }

        /// <summary>
        /// Depth-first count of FormItem blocks along a sibling chain and all their descendants.
        /// Example: a chain of a FormItem, a compound block holding one FormItem, and a text block
        /// gives 2.
        /// </summary>
        private int CountFormItemsInBlock(IBlock block)
        {
            int count = 0;
            for (IBlock currentBlock = block; currentBlock != null; currentBlock = currentBlock.NextSibling?.Element)
            {
                if (currentBlock.BlockType == BlockType.FormItem)
                {
                    count++;
                }
                if (currentBlock.FirstChild != null)
                    count += CountFormItemsInBlock(currentBlock.FirstChild.Element);
            }
            return count;
        }

        public override BlockType BlockType
        {
            get { return BlockType.FormItem; }
        }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // this is to find the same information in the quick code, in the compiler the counter is incremented at creation of the form item->create argument,
            // but if you edit the form item (e.g. insert a constraint) this knowledge is lost.
            if (this.Parent != null && this.Parent.FirstChild != null)
                this.IndexInForm = CountFormItemsInBlock(this.Parent.FirstChild.Element);

            // The as cast yields null for any other argument type, and the three properties below
            // then throw NullReferenceException.
            this.ItemDefinition = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as
                IFormItemDefinitionArgument;

            // Child blocks follow the definition in the stream and use up the rest of it.
            ReadInnerBlocks(reader, blockFactory, argumentFactory);
        }

        public IFormItemDefinitionArgument ItemDefinition { get; private set; }

        public int IndexInForm { get; private set; }

        public IField Field => ItemDefinition.Field;

        public QuestionnaireItemOptions Options => ItemDefinition.Options;

        public QuickCodeQuestionType QuestionType => ItemDefinition.ItemType;
    }
}
