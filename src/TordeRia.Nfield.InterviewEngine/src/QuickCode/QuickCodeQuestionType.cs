namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    /// <summary>
    /// Question types in declaration order; None is the default value zero.
    /// </summary>
    public enum QuickCodeQuestionType
    {
        None = 0,
        Codes = 1,
        Number = 2,
        Open = 3,
        Scale = 4,
        Line = 5,
        // The data map builder reads type 6 as an alpha question.
        Alpha = 6,
        Form = 7,
        Language = 8,
        Grid = 9,
        Matrix = Grid,
        Dummy = 10,
        Empty = 11
    }
}
