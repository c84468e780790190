/*
 * End statement carrying a reason, which is read as a single argument of whatever type the stream
 * encodes. For that reason Reason is typed only as IArgument.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.EndWithReason)]
    internal sealed class EndWithReasonBlock : BlockBase, IEndWithReasonBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.EndWithReason; }
        }

        public IArgument Reason { get; private set; }

        protected override void ReadBlockContents(Stream reader,
            IBlockFactory blockFactory, IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Reason is the only content this method reads; any bytes after it are left unread
            // here.
            this.Reason = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
