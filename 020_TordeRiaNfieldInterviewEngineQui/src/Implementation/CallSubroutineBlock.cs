/*
 * Block of type CallSubroutine. It reads three arguments in order: one that is discarded, a field
 * argument, and a text argument that names the subroutine. A wrong argument kind in the second or
 * third position raises InvalidDataException. After loading, it looks up the named subroutine in
 * the enclosing INewBlock and copies that subroutine's NextOrder into Order. Order stays 0 when
 * either lookup finds nothing.
 */
using System.IO;
using TordeRia.Nfield.StructuredDocuments;


namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.CallSubroutine)]
    internal sealed class CallSubroutineBlock : BlockBase, ICallSubroutineBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public CallSubroutineBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        #region ICallSubroutineBlock Members

        public override BlockType BlockType
        {
            get { return BlockType.CallSubroutine; }
        }

        public string SubroutineName { get; private set; }

        public int Order { get; private set; }

        public IField Field { get; private set; }

        protected override void ReadBlockContents ( IStreamReader reader )
        {
            // The first argument is consumed only to advance the reader to the field argument.
            Unused.Parameter ( _argumentFactory.CreateArgumentFromReader( this, reader ));

            var fieldArgument = _argumentFactory.CreateArgumentFromReader( this, reader ) as IFieldArgument;
            if ( fieldArgument == null )
            {
                throw new InvalidDataException( "Expected a field argument for the subroutine call." );
            }
            Field = fieldArgument.Field;

            var subroutineNameArgument = _argumentFactory.CreateArgumentFromReader(this, reader) as ITextArgument;
            if (subroutineNameArgument == null)
            {
                throw new InvalidDataException("Expected a text argument for the subroutine name.");
            }
            SubroutineName = subroutineNameArgument.Text;
            // This call must come after SubroutineName is set. It also depends on the block
            // already being attached to its parent, which BlockFactory does before calling
            // LoadFrom.
            SetOrder ();
        }

        #endregion

        private void SetOrder ()
        {
            INewBlock parentSurveyBlock = FindTypedParent<INewBlock> ();
            if ( parentSurveyBlock != null )
            {
                ISubroutineBlock subroutineBlock = parentSurveyBlock.FindSubroutine ( SubroutineName );
                if ( subroutineBlock != null )
                {
                    Order = subroutineBlock.NextOrder;
                }
            }
        }
    }
}
