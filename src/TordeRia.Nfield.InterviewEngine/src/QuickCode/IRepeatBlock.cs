/*
 * An internal ordered block exposing a count, option flags, a field and a control block, with
 * flags for skipping missing categories and for running a simulation.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IRepeatBlock : IOrderedBlock
    {
        int Count { get; }
        QuestionnaireItemOptions Options { get; }
        IField Field { get; }
        bool SkipMissingCategories { get; }
        bool IsRunningSimulation { get; }
        IControlBlock Control { get; }
    }
}
