/*
 * Reads a get-data block as a count variable, a list of variable references and a closing text
 * query. ReadBlockContents reads the count reference and lets it load its array index from the
 * same reader. It then reads arguments until one is a text block. Variable references before it
 * are collected, and any other argument stops the read with InvalidDataException.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.Collections.Generic;
    using System.IO;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.GetData)]
    internal sealed class GetDataBlock : CompoundBlockBase, IGetDataBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public GetDataBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
            // Created in the constructor so ReadBlockContents can append without a null check.
            Variables = new List<IVariableReferenceArgument>();
        }

        public override BlockType BlockType
        {
            get { return BlockType.GetData; }
        }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The direct cast throws InvalidCastException for a non-variable argument; a null from
            // the factory skips LoadArrayIndex.
            Count =
                (IVariableReferenceArgument)_argumentFactory.CreateArgumentFromReader(this, reader);
            
            if (Count != null)
            {
                // The array index follows the count argument in the stream, so it must be read
                // before the loop reads further arguments.
                Count.LoadArrayIndex(this, reader);
            }

            // For a stream of [count, index data, var a, var b, text q], the loop yields Variables
            // [a, b] and Query q. A null argument fails both casts and throws.
            while (Query == null)
            {
                var arg = _argumentFactory.CreateArgumentFromReader(this, reader);
                var variableArg = arg as IVariableReferenceArgument;
                if (variableArg != null)
                {
                    Variables.Add(variableArg);
                    continue;
                }

                var textArg = arg as ITextBlockArgument;
                if (textArg == null)
                {
                    throw new InvalidDataException("Expected variable argument or text argument");
                }
                Query = textArg;
            }
        }

        public IVariableReferenceArgument Count { get; private set; }

        public IList<IVariableReferenceArgument> Variables { get; private set; }

        public ITextBlockArgument Query { get; private set; }
    }
}
