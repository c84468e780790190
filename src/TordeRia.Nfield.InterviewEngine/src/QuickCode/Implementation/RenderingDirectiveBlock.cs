/*
 * Reads a rendering directive as one text argument and reports it as a RenderingDirective
 * constraint.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.RenderingDirective)]
    internal class RenderingDirectiveBlock : CompoundBlockBase, IRenderingDirectiveBlock
    {
        public override BlockType BlockType => BlockType.RenderingDirective;

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            // The cast throws InvalidCastException if the decoded argument is not a text argument.
            Directive = (ITextBlockArgument) argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }

        public ITextBlockArgument Directive { get; private set; }

        public InputItemConstraintType ConstraintType => InputItemConstraintType.RenderingDirective;
    }
}
