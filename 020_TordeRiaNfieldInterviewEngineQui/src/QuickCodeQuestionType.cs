namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    /// <summary>
    /// Question types in declaration order; None is the default value zero.
    /// </summary>
    public enum QuickCodeQuestionType
    {
        None,
        Codes,
        Number,
        Open,
        Alpha,
        Line,
        Scale,
        Form,
        Language,
        Grid
    }
}
