/*
 * Compound end-page block. It reads an end reason, skips one byte and reads its child blocks. It
 * then registers itself with the nearest ancestor that implements ILanguageItemOwnerBlock.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Endpage)]
    internal sealed class EndpageBlock : CompoundBlockBase, IEndpageBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.Endpage; }
        }

        public int EndReason { get; private set; }

        protected override void ReadBlockContents(Stream reader,
            IBlockFactory blockFactory,
            IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            IArgument answer = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            // Any argument that is not an IntegerArgument, including null, falls back to 18.
            EndReason = (answer as IntegerArgument)?.Value ?? 18;

            // Skip expression/filter at end
            reader.ReadByte();

            // Registration comes after the children are read, so the holding block receives the
            // finished block.
            this.ReadInnerBlocks(reader, blockFactory, argumentFactory);
            this.RegisterWithHoldingBlock();
        }

        private void RegisterWithHoldingBlock()
        {
            var holdingBlock = this.FindTypedParent<ILanguageItemOwnerBlock>();
            holdingBlock.SetEndpageBlock(this, EndReason);
        }
    }
}
