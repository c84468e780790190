/*
 * Argument holding an id as a concrete TextBlock that can be turned into a question number.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IIdArgument : IArgument
    {
        TextBlock Id { get; }

        int GetQuestionNumber();
    }
}
