/*
 * Reads a single text argument from the stream and exposes its text as Id; MatrixBlock.TryGetId
 * looks for such a child to name a matrix.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;

    [BlockDefinition(BlockType.Id)]
    internal sealed class IdBlock : BlockBase, IIdBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Id;
            }
        }

        public string Id
        {
            get; private set;
        }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            // Only the argument's text is kept; the argument object itself is not stored.
            var argument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as ITextArgument;
            Id = argument.Text;
        }

        protected override bool IsWhitespaceOnly {
            get
            {
                return true;
            }
        }
    }
}
