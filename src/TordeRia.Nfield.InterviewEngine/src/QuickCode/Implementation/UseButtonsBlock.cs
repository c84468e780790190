using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Gives a question the categories of a list as buttons. Its stream layout is the record
    /// field of the button answer (position, length, fraction, options as Int32), then the list
    /// reference argument, then inner blocks.
    /// </summary>
    [BlockDefinition(BlockType.UseButtons)]
    internal sealed class UseButtonsBlock : CompoundBlockBase, IUseButtonsBlock
    {
        public override BlockType BlockType => BlockType.UseButtons;

        public IField Field { get; private set; }

        public IArgument ListReferenceArgument { get; private set; }

        public IUseButtonsBlock CreateCloneForLanguage()
        {
            return new UseButtonsBlock { Field = Field, ListReferenceArgument = ListReferenceArgument, LineNumber = LineNumber };
        }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            Field = new Field
            {
                Position = reader.ReadInt32(),
                Length = reader.ReadInt32(),
                Fraction = reader.ReadInt32(),
                Options = (FieldOptions)reader.ReadInt32()
            };
            ListReferenceArgument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

            ReadInnerBlocks(reader, blockFactory, argumentFactory);
        }
    }

    /// <summary>Names a variable shown on the current segment; its content is a text argument.</summary>
    [BlockDefinition(BlockType.Var)]
    internal sealed class VariableBlock : BlockBase, IVariableBlock
    {
        public override BlockType BlockType => BlockType.Var;

        public ITextArgument Variable { get; private set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            Variable = (ITextArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
