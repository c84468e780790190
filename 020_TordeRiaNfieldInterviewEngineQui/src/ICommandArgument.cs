/*
 * An argument that carries a single ExpressionOperator value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ICommandArgument : IArgument
    {
        ExpressionOperator ExpressionOperator { get; }
    }
}
