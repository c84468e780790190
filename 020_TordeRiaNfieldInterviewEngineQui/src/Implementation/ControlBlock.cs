/*
 * Block of type Control. It reads a question number argument and then a control type argument; a
 * different kind in either position makes the cast throw.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Control)]
    internal class ControlBlock : BlockBase, IControlBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public ControlBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        #region IControlBlock Members

        public override BlockType BlockType
        {
            get { return BlockType.Control; }
        }

        public IQuestionNumberArgument ControlQuestion { get; private set; }

        public IControlTypeArgument ControlType { get; private set; }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            ControlQuestion = (IQuestionNumberArgument)_argumentFactory.CreateArgumentFromReader(this, reader);
            ControlType = (IControlTypeArgument)_argumentFactory.CreateArgumentFromReader(this, reader);

            // This relies on the block being appended to its parent before loading. If the parent
            // implements IControlBlockHolder, it is given this block as its Control, replacing any
            // earlier one.
            var controlBlockHolder = Parent as IControlBlockHolder;
            if (controlBlockHolder != null)
            {
                controlBlockHolder.Control = this;
            }
        }
            
        #endregion
    }
}
