/*
 * Reads an introduction section and registers it as the IntroBlock of the nearest
 * ILanguageItemOwnerBlock ancestor. During rearranging it gains a user-interface options child and
 * is moved within its parent.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Intro)]
    internal sealed class IntroBlock : CompoundBlockBase
    {
        public override BlockType BlockType { get { return BlockType.Intro; } }
        
        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            if (this.FindElement<IUserInterfaceOptionsBlock>(e => true) == null)
            {
                InsertChild(new UserInterfaceOptionsBlock());
            }
            var parent = Parent;
            // Removing the block and inserting it again moves it to wherever InsertChild places
            // new children, before its own children are rearranged.
            parent.RemoveChild(this);
            parent.InsertChild(this);
            base.RearrangeBlocks(blockFactory, argumentFactory);
        }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The leading argument and the single byte after it are consumed but not kept, which
            // positions the stream at the inner blocks.
            argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            reader.ReadByte();
            ReadInnerBlocks(reader, blockFactory, argumentFactory);
            RegisterWithHoldingBlock();
        }

        private void RegisterWithHoldingBlock()
        {
            var holdingBlock = this.FindTypedParent<ILanguageItemOwnerBlock>();
            if (holdingBlock == null)
            {
                return;
            }

            holdingBlock.IntroBlock = this;
        }
    }
}
