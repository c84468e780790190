/*
 * Reads a block whose single target is either a variable reference or a question. A variable
 * reference goes on to read its array index from the stream. Otherwise a new
 * QuestionNumberArgument is filled with either the question id or the numeric question number.
 * Only one of VariableReference and QuestionNumberArgument is assigned.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Buffer)]
    internal class BufferBlock : BlockBase, IBufferBlock
    {
        public override BlockType BlockType => BlockType.Buffer;
        public IVariableReferenceArgument VariableReference { get; private set; }
        public QuestionNumberArgument QuestionNumberArgument { get; private set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            var argument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
          
            if (argument is IVariableReferenceArgument variableReference)
            {
                VariableReference = variableReference.LoadArrayIndex(this, reader, argumentFactory, blockFactory);
            }
            else
            {
                QuestionNumberArgument = new QuestionNumberArgument();
                if (argument is IIdArgument idArgument )
                {
                    QuestionNumberArgument.QuestionId = idArgument;
                }
                else
                {
                    // Any argument that is neither a variable reference nor an id must be a
                    // QuestionNumberArgument; otherwise this cast throws InvalidCastException.
                    var questionNumberArgument = (QuestionNumberArgument)argument;
                    QuestionNumberArgument.QuestionNumber = questionNumberArgument.QuestionNumber;
                }
            }
        }
    }
}
