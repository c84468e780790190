/*
 * Reads a subroutine call as three arguments: an ignored first one, a field and the subroutine's
 * name. It throws InvalidDataException when the second or third argument is the wrong kind. After
 * reading, it asks the enclosing New block for the named subroutine and takes a call order number
 * from it. Order stays 0 when there is no enclosing New block or no matching subroutine.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.CallSubroutine)]
    internal sealed class CallSubroutineBlock : BlockBase, ICallSubroutineBlock
    {
        public override BlockType BlockType => BlockType.CallSubroutine;
        public string SubroutineName { get; private set; }
        public int Order { get; private set; }
        public IField Field { get; private set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            // skip the first argument, it is not needed
            argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

            if (argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) is IFieldArgument field)
            {
                Field = field.Field;
            }
            else
            {
                throw new InvalidDataException("Expected a field argument for the subroutine call.");
            }

            if (argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) is ITextArgument callSubroutineBlockName)
            {
                SubroutineName = callSubroutineBlockName.Text;
            }
            else
            {
                throw new InvalidDataException("Expected a text argument for the subroutine name.");
            }
            SetOrder();
        }

        private void SetOrder()
        {
            // This lookup relies on the block factory having appended this block to its parent
            // before loading it, so the parent chain already exists at this point.
            var root = this.FindTypedParent<INewBlock>();
            if (root == null)
            {
                return;
            }
            var subroutineBlock = root.FindSubroutine(SubroutineName);
            if (subroutineBlock != null)
            {
                this.Order = subroutineBlock.GenerateCallOrder();
            }
        }
    }
}
