/*
 * Count statement that reads a target argument and then a source argument, in that order.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Count)]
    internal class CountBlock : BlockBase, ICountBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.Count; }
        }

        public IArgument Target { get; private set; }
        public IArgument Source { get; private set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            this.Target = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            // A variable target is followed in the stream by its array index. The index must be
            // consumed before Source is read, or Source would start at the index bytes.
            if (this.Target.ArgumentType == ArgumentType.Variable)
            {
                ((IVariableReferenceArgument)(this.Target)).LoadArrayIndex(this, reader, argumentFactory, blockFactory);
            }

            // No array index is read for Source here, whatever its type.
            Source = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
