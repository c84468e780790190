/*
 * Date statement carrying one argument, Target, which the argument factory reads from the block's
 * stream. Target has a public setter, so it can also be replaced after loading.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Date)]
    internal class DateBlock : BlockBase, IDateBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.Date; }
        }

        public IArgument Target { get; set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            Target = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
