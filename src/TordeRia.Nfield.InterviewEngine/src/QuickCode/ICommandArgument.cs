/*
 * Argument that carries one ExpressionOperator value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface ICommandArgument : IArgument
    {
        ExpressionOperator ExpressionOperator { get; }
    }
}
