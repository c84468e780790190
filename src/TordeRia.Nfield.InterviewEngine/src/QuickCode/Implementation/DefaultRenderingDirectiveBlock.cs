/*
 * Compound block that pairs a question type with a text directive, both read from the stream as
 * arguments.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.DefaultRenderingDirective)]
    internal class DefaultRenderingDirectiveBlock : CompoundBlockBase, IDefaultRenderingDirectiveBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.DefaultRenderingDirective; }
        }

        protected override void ReadBlockContents(Stream reader,
            IBlockFactory blockFactory,
            IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            // The direct casts throw InvalidCastException if the stream holds a different argument
            // type at either position.
            var questionType = (IIntegerArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            // The integer is cast straight to QuickCodeQuestionType, so a number outside the enum
            // still yields that numeric value.
            this.QuestionType = (QuickCodeQuestionType)questionType.Value;
            this.Directive = (ITextBlockArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }

        public QuickCodeQuestionType QuestionType { get; private set; }
        public ITextBlockArgument Directive { get; private set; }
    }
}
