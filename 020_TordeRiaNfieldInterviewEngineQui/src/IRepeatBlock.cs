namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    /// <summary>
    /// Repeats its children Count times, in RepeatOrder.
    /// </summary>
    public interface IRepeatBlock : ICompoundBlock
    {
        int Count { get; }
        QuestionnaireItemOptions Options { get; }
        IField Field { get; }
    }
}
