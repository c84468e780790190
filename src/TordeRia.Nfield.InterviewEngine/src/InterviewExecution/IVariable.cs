/*
 * Variable with a read-only value, integer-indexed child variables, its own index and a maximum
 * index.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IVariable
    {
        object Value { get; }

        IVariable this[int index] { get; set; }

        int Index { get; }

        int MaxIndex { get; }
    }
}
