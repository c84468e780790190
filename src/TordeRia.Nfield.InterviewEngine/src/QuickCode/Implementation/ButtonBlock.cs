/*
 * A compound block holding a button value and its label text, read from the stream in that order
 * as two arguments.
 */
using System.IO;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Button)]
    internal class ButtonBlock : CompoundBlockBase, IButtonBlock
    {
        public override BlockType BlockType => BlockType.Button;
        public IArgument Value { get; private set; }
        public ITextBlockArgument Text { get; private set; }

        public IButtonBlock CreateCloneForLanguage()
        {
            // The clone shares the same Value and Text objects; it copies neither the children nor
            // the line number.
            return new ButtonBlock {Value = this.Value, Text = this.Text};
        }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Value = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            // The cast throws if the second argument is not a text block argument.
            Text = (ITextBlockArgument) argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
