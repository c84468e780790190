/*
 * Block of type Count. It reads a destination argument of any kind, followed by a source that must
 * be a question number argument.
 */
using TordeRia.Nfield.StructuredDocuments;
using System;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Count)]
    internal class CountBlock : BlockBase, ICountBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public CountBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.Count; }
        }

        public IArgument Destination { get; private set; }

        public IQuestionNumberArgument Source { get; private set; }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Destination = _argumentFactory.CreateArgumentFromReader(this, reader);
            // A source of any other argument kind makes this cast throw InvalidCastException,
            // which ends loading.
            Source = (IQuestionNumberArgument)_argumentFactory.CreateArgumentFromReader(this, reader);
        }
    }
}
