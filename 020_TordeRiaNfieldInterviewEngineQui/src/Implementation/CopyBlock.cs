/*
 * Block of type Copy. It reads target and source as CopyBlockBase does, then optionally a form
 * item reference that changes the target.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Copy)]
    internal class CopyBlock : CopyBlockBase, ICopyBlock
    {
        private readonly IArgumentFactory _argumentFacory;

        public CopyBlock ( IDocument<IBlock> document, IArgumentFactory argumentFactory )
            : base(document,argumentFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFacory = argumentFactory;
        }
        
        public override BlockType BlockType
        {
            get { return BlockType.Copy; }
        }

        public override bool IsContainer
        {
            get { return true; }
        }

        protected override void ReadBlockContents ( IStreamReader reader )
        {
            Ensure.ArgumentNotNull ( reader, "reader" );
            base.ReadBlockContents ( reader );
            // Bytes left after target and source carry a form item reference. The target's
            // question number is kept, and Target is replaced by a QuestionFormItem argument that
            // combines it with the reference value.
            if ( !reader.IsAtEndOfStream )
            {
                // Target must be an IQuestionNumberArgument at this point, or the cast throws.
                int questionNumber = ( ( IQuestionNumberArgument ) Target).QuestionNumber;
                var formItemReference = _argumentFacory.CreateArgumentFromReader ( this, reader ) as IIntegerArgument;
                Target = _argumentFacory.CreateArgumentFor(ArgumentType.QuestionFormItem);
                ((QuestionFormItemArgument)Target).QuestionNumber = questionNumber;
                ((QuestionFormItemArgument)Target).FormItemReference = formItemReference.Value;
            }
        }
    }
}
