/*
 * State of an executing repeat: activating it after a previous block, ordering its repetitions
 * with an IRandomizer, ending it, and describing the table it produces.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExecutingRepeat
    {
        void ActivateRepeat(IExecutingBlock previous);
        /// <summary>
        /// The second overload takes an explicit repetition array; the first leaves the repetitions
        /// to the implementation.
        /// </summary>
        void ActivateRepeat(IExecutingBlock previous, int[] repetitions);
        /// <summary>
        /// Ordering takes the repetition count, the ordered repeat block and a randomizer, so the
        /// resulting RepeatNumbers can be randomized.
        /// </summary>
        void SetOrder(int count, IOrderedBlock repeatBlock, IRandomizer randomizer);
        int[] RepeatNumbers { get; }
        void EndRepeat();
        bool HasRepeatEnded { get; }
        string TableName { get; set; }
        string TableDescription { get; set; }
        int NumberOfPossibleIterations { get; set; }
    }
}
