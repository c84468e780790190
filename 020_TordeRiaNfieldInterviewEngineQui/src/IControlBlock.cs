/*
 * A block that pairs a control question argument with a control type argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IControlBlock : IBlock
    {

        IQuestionNumberArgument ControlQuestion { get; }

        IControlTypeArgument ControlType { get; }
    }
}
