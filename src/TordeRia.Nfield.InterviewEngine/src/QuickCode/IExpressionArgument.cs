/*
 * Argument holding an expression as a sequence of arguments.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IExpressionArgument : IArgument
    {
        IEnumerable<IArgument> Expression { get; }
    }
}
