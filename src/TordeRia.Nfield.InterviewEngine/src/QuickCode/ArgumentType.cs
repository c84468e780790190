/*
 * Argument kinds with explicit, sparse numbers; String, Reference and Code (9 to 11) are declared
 * last, so the numbers, not declaration order, define each value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public enum ArgumentType
    {
        Undefined = 0,
        Character = 1,
        Command = 2,
        QuestionNumber = 3,
        Integer = 5,
        Float = 6,
        Field = 7,
        Text = 8,
        QuestionCategory = 14,
        FormItemDefinition = 19,
        ControlType = 20,
        Expression = 21,
        Variable = 22,
        TextBlock = 24,
        TransposeType = 26,
        Id = 27,
        QuestionFormItem = 100,
        String = 9,
        Reference = 10,
        Code = 11,
    }
}
