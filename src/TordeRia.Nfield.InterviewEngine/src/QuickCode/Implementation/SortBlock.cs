/*
 * Reads a sort instruction whose single text argument is wrapped in SortArguments.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Sort)]
    internal class SortBlock : BlockBase, ISortBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Sort;
            }
        }

        public SortArguments Arguments { get; private set; }

        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // If the argument is not a TextArgument, null is passed and SortArguments then reports
            // the default language code.
            Arguments = new SortArguments((argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as TextArgument)?.Text);
        }

        #endregion
    }
}
