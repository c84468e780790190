/*
 * Reads a constraint block whose body is a single argument, stored as RangeValue. Subclasses
 * supply only the block and constraint types.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;
    using TordeRia.Nfield.InterviewEngine.Helpers;

    internal abstract class RangeBlockBase : BlockBase, IRangeBlock
    {
        public abstract InputItemConstraintType ConstraintType { get;  }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // start reading block: header already read
            RangeValue = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
        
        public IArgument RangeValue { get; private set; }
    }
}
