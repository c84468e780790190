/*
 * Shared base for jump blocks whose only content is one argument read from the stream and kept as
 * Location; no inner blocks are read.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using System.IO;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class JumpBlockBase : BlockBase, IJumpBlock
    {
        public IArgument Location { get; private set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            Location = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
