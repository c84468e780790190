/*
 * Reads a block of nested init steps and registers it as the InitBlock of the nearest INewBlock
 * ancestor. During rearranging it adds a CallInitBlock to its parent, placed right after an
 * IntroBlock or, if there is none, after an IntroductionBlock.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Init)]
    internal class InitBlock : CompoundBlockBase, IInitBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Init;
            }
        }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            ReadInnerBlocks(reader, blockFactory, argumentFactory);
            RegisterWithNewBlock();
        }

        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            var newCallInitBlock = new CallInitBlock();
            // An IntroBlock is preferred over an IntroductionBlock when both exist; with neither,
            // InsertChild decides where the call block goes.
            var block = (Parent.FindElement<IntroBlock>(b => true) ??
                         (ICompoundBlock) Parent.FindElement<IntroductionBlock>(b => true));
            if (block != null)
            {
                Parent.InsertChildAfter(newCallInitBlock, block);
            }
            else
            {
                Parent.InsertChild(newCallInitBlock);
            }

            base.RearrangeBlocks(blockFactory, argumentFactory);
        }

        /// <summary>
        /// With no INewBlock above it, the block stays unregistered and nothing else happens.
        /// </summary>
        private void RegisterWithNewBlock()
        {
            var newBlock = this.FindTypedParent<INewBlock>();
            if (newBlock == null)
            {
                return;
            }

            newBlock.InitBlock = this;
        }
    }
}
