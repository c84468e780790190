/*
 * Get-data block shape: result variable, output variables, and query text argument.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
	interface IGetDataBlock : ICompoundBlock
	{
		IVariableReferenceArgument Result { get; }
		IList<IVariableReferenceArgument> Variables { get; }
		ITextBlockArgument Query { get; }
	}
}
