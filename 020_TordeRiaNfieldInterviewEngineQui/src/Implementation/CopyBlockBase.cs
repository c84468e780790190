/*
 * Abstract base for copy-style blocks. It reads a target argument and then a source argument, of
 * any kind, and exposes both.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class CopyBlockBase : BlockBase, ICopyBlockBase
    {
        private readonly IArgumentFactory _argumentFactory;

        protected CopyBlockBase ( IDocument<IBlock> document, IArgumentFactory argumentFactory )
            : base ( document )
        {
            Ensure.ArgumentNotNull ( argumentFactory, "argumentFactory" );
            _argumentFactory = argumentFactory;
        }

        public IArgument Target { get; internal set; }
        public IArgument Source { get; internal set; }

        protected override void ReadBlockContents ( IStreamReader reader )
        {
            Ensure.ArgumentNotNull ( reader, "reader" );

            // Target is read first. The internal setters let CopyBlock replace Target after this
            // base method returns.
            Target = _argumentFactory.CreateArgumentFromReader ( this, reader );
            Source = _argumentFactory.CreateArgumentFromReader ( this, reader );
        }
    }
}
