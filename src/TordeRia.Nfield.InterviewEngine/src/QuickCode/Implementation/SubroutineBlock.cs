/*
 * Reads a subroutine definition. It takes a text argument as the name, consumes a second argument
 * without using it, reads the body as inner blocks, then registers itself with the enclosing new
 * block if there is one. GenerateCallOrder hands out increasing numbers per subroutine instance.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Subroutine)]
    internal class SubroutineBlock : CompoundBlockBase, ISubroutineBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Subroutine;
            }
        }
        #region Properties

        public string SubroutineName { get; internal set; }

        /// <summary>
        /// Starts at 0 and only grows, so the first GenerateCallOrder call returns 1, the next 2,
        /// and so on.
        /// </summary>
        private int _currentOrder = 0;

        #endregion
        #region Public

        public int GenerateCallOrder()
        {
            return ++_currentOrder;
        }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            ITextArgument textArgument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as ITextArgument;

            // A missing or non-text name argument stops reading with an InvalidDataException.
            if (textArgument == null)
            {
                throw new InvalidDataException("Invalid argument type");
            }
            
            this.SubroutineName = textArgument.Text;

            // Unknown argument.
            argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

            // The body is read before registration, so the registered subroutine already has its
            // children.
            ReadInnerBlocks(reader, blockFactory, argumentFactory);

            RegisterWithNewBlock();
        }

        private void RegisterWithNewBlock()
        {
            var newBlock = this.FindTypedParent<INewBlock>();
            if(newBlock == null)
            {
                return;
            }

            newBlock.AddSubroutine(this);
        }

        #endregion
    }
}
