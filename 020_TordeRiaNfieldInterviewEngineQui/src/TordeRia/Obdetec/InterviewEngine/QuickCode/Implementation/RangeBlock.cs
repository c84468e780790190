using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Input block for a sequential sequence of numbers, section in the script file that defines this block
    /// 
    ///   Range
    ///     +-- RangeBounds
    ///     |         
    ///     +-- RangeSteps
    ///
    /// </summary>
    [BlockDefinition(BlockType.Range)]
    internal class RangeBlock : RangeBlockBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="argumentFactory"></param>
        public RangeBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document, argumentFactory)
        {
        }

        /// <summary>
        /// Block type
        /// </summary>
        public override BlockType BlockType
        {
            get
            {
                // The bounds and steps are read by RangeBlockBase; this class only supplies the
                // types.
                return BlockType.Range;
            }
        }


        public override InputItemConstraintType ConstraintType
        {
            get
            {
                // Reported as a range constraint to the input item container.
                return InputItemConstraintType.Range;
            }
        }
    }
}
