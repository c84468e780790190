/*
 * Reads a template block whose only content read here is its name, a text-block argument. Because
 * of the as-cast, TemplateName is null when the argument is of another type.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Template)]
    internal sealed class TemplateBlock : CompoundBlockBase, ITemplateBlock
    {
        #region Properties

        public ITextBlockArgument TemplateName { get; private set; }

        public override BlockType BlockType
        {
            get { return BlockType.Template; }
        }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            TemplateName = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as ITextBlockArgument;
        }

        #endregion
    }
}
