/*
 * Block of type Buffer. Its only content is a variable reference, read through the argument
 * factory, plus the array index that follows it.
 */
using System;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Buffer)]
    internal class BufferBlock : BlockBase, IBufferBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public BufferBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        #region IBufferBlock Members

        public override BlockType BlockType
        {
            get { return BlockType.Buffer; }
        }

        public IVariableReferenceArgument VariableReference { get; private set; }
        
        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The argument created from the stream must implement IVariableReferenceArgument, or
            // the cast throws. LoadArrayIndex then reads further from the same reader, and its
            // return value is what gets stored.
            VariableReference = ( ( IVariableReferenceArgument ) _argumentFactory.CreateArgumentFromReader(this, reader)).LoadArrayIndex ( this, reader );    
        }
        #endregion
    }
}
