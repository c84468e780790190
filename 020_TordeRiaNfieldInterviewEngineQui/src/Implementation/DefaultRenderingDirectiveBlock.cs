/*
 * Compound block of type DefaultRenderingDirective. It pairs a question type with a text-block
 * directive read from the stream.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.DefaultRenderingDirective)]
    internal class DefaultRenderingDirectiveBlock : CompoundBlockBase, IDefaultRenderingDirectiveBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public DefaultRenderingDirectiveBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.DefaultRenderingDirective; }
        }
        
        protected override void ReadBlockContents(IStreamReader reader)
        {
            // The first argument must be an integer argument and the second a text-block argument,
            // or the cast throws. The integer's Value is cast directly to QuickCodeQuestionType.
            var questionTypeArgument = (IIntegerArgument) _argumentFactory.CreateArgumentFromReader(this, reader);
            QuestionType = ( QuickCodeQuestionType ) questionTypeArgument.Value;
            Directive = (ITextBlockArgument)_argumentFactory.CreateArgumentFromReader(this, reader);
        }

        public QuickCodeQuestionType QuestionType { get; private set; }

        public ITextBlockArgument Directive { get; private set; }
    }
}
