/*
 * Reads a section of nested blocks with no leading arguments and registers it as the
 * IntroductionBlock of the nearest ILanguageItemOwnerBlock ancestor. During rearranging it adds a
 * user-interface options child if none is found. InitBlock places its CallInitBlock after this
 * block when no IntroBlock exists.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using System.IO;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Introduction)]
    internal sealed class IntroductionBlock : CompoundBlockBase
    {
        public override BlockType BlockType { get { return BlockType.Introduction; } }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {            
            ReadInnerBlocks(reader, blockFactory, argumentFactory);
            RegisterWithHoldingBlock();
        }

        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            // The check comes first so that rearranging again does not add a second options block.
            if (this.FindElement<IUserInterfaceOptionsBlock>(e => true) == null)
            {
                InsertChild(new UserInterfaceOptionsBlock());
            }
            base.RearrangeBlocks(blockFactory, argumentFactory);
        }

        protected override bool IsWhitespaceOnly { get { return true; } }

        private void RegisterWithHoldingBlock()
        {
            var holdingBlock = this.FindTypedParent<ILanguageItemOwnerBlock>();
            if (holdingBlock == null)
            {
                return;
            }

            holdingBlock.IntroductionBlock = this;
        }
    }
}
