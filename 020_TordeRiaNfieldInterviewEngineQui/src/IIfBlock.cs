/*
 * A compound block governed by one expression argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IIfBlock : ICompoundBlock
    {

        IExpressionArgument ExpressionArgument { get; }
    }
}
