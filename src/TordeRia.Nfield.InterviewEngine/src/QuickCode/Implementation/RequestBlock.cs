/*
 * Reads a request as three arguments in a fixed order: a result variable reference, a response
 * variable reference and a request name. Each reference's array index is loaded right after it, so
 * those bytes are consumed before the next argument starts.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Request)]
    internal class RequestBlock : CompoundBlockBase, IRequestBlock
    {
        public IVariableReferenceArgument Result { get; set; }

        public IVariableReferenceArgument Response { get; set; }

        public override bool IsExpensive => true;

        public ITextBlockArgument RequestName { get; set; }

        public override BlockType BlockType => BlockType.Request;

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The cast throws InvalidCastException if the factory returns another kind of
            // argument.
            this.Result = (IVariableReferenceArgument) argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            // Skipped when the factory returns null, and then no array index bytes are read.
            this.Result?.LoadArrayIndex(this, reader, argumentFactory, blockFactory);

            this.Response = (IVariableReferenceArgument) argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            this.Response?.LoadArrayIndex(this, reader, argumentFactory, blockFactory);

            this.RequestName = (ITextBlockArgument) argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
