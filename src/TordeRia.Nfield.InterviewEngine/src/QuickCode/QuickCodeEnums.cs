namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    /// <summary>What a questionnaire is loaded for: an interview, a simulation or a data map.</summary>
    public enum QuestionnaireMode
    {
        Interview = 0,
        Simulation,
        DataMap
    }

    /// <summary>
    /// Where an order block takes its order from. The order block reads 'R' (the response order of
    /// a question) as Response, any other character as Inverse; the randomizer names the same
    /// values AnswerOrder and RandomOrder.
    /// </summary>
    public enum OrderReferenceType
    {
        OrderFromArray = 0,
        AnswerOrder = 1,
        RandomOrder = 2,
        Response = AnswerOrder,
        Inverse = RandomOrder
    }

    /// <summary>How a matrix is laid out, as its transpose-type argument gives it (an Int16).</summary>
    public enum TransposeType
    {
        None = 0,
        Transposed = 1
    }
}
