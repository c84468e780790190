/*
 * A compound block with a count variable, a list of target variables and a query text block.
 */
using System.Collections.Generic;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IGetDataBlock : ICompoundBlock
    {

        IVariableReferenceArgument Count { get; }

        IList<IVariableReferenceArgument> Variables { get; }

        ITextBlockArgument Query { get; }
    }
}
