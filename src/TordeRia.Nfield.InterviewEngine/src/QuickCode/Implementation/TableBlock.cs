/*
 * Reads a table block that reports itself as a container. Its name and description come from one
 * text-block argument.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Table)]
    internal class TableBlock : BlockBase, ITableBlock
    {
        #region Properties

        public override BlockType BlockType
        {
            get
            {
                return BlockType.Table;
            }
        }

        public override bool IsContainer
        {
            get
            {
                return true;
            }
        }

        public ITextBlockArgument NameAndDescription { get; private set; }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

            // A direct cast, so any other argument type throws an InvalidCastException.
            NameAndDescription = (ITextBlockArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }

        #endregion
    }
}
