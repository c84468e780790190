/*
 * Declares repeat control for an executing block: two ways to start a repeat, the resulting repeat
 * numbers, an end call and a flag for whether the repeat has ended.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExecutingRepeat
    {
        void ActivateRepeat(IExecutingBlock previous, int count, Order activateType, IRandomizer randomizer);
        /// <summary>
        /// This overload takes the repetition numbers directly, with no count, order or randomizer.
        /// </summary>
        void ActivateRepeat(IExecutingBlock previous, int[] repetitions);
        int[] RepeatNumbers { get; }
        void EndRepeat();
        bool HasRepeatEnded { get; }
    }
}
