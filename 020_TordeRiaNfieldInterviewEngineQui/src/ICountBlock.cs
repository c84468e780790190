/*
 * A block that pairs a destination argument with a source question number argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ICountBlock : IBlock
    {

        IArgument Destination { get; }

        IQuestionNumberArgument Source { get; }
    }
}
