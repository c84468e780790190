/*
 * Base for single-value range blocks such as MinBlock and MaxBlock. ReadBlockContents reads one
 * argument of any type as RangeValue. Subclasses supply the block type and the constraint type.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    internal abstract class RangeBlockBase : BlockBase, IRangeBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public RangeBlockBase(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        /// <summary>
        /// Kept as IArgument, so the value may be an integer, float or any other argument type the
        /// factory produces.
        /// </summary>
        public IArgument RangeValue { get; private set; }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            RangeValue = _argumentFactory.CreateArgumentFromReader(this, reader);
        }

        public abstract InputItemConstraintType ConstraintType { get; }
    }
}
