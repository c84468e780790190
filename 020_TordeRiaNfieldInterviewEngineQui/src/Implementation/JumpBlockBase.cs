/*
 * Abstract base for jump-style blocks. It reads a single Location argument, of any kind, from the
 * stream after the line number.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class JumpBlockBase : BlockBase, IJumpBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public JumpBlockBase(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public IArgument Location { get; private set; }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // The argument's kind is not checked here, so any registered argument type is accepted
            // as the Location.
            Location = _argumentFactory.CreateArgumentFromReader(this, reader);
        }
    }
}
