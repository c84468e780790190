/*
 * Splits an evaluated text argument by one or more delimiters and writes the pieces and their
 * count back to interview variables. The delimiter is either a single text value or, when the
 * block's delimiter refers to a variable at index -1, every non-empty element of that variable
 * from index 1 to its MaxIndex. Empty pieces are dropped by StringSplitOptions.RemoveEmptyEntries.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.SplitString)]
    internal sealed class SplitStringBlockRenderer : BlockRendererBase<ISplitStringBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public SplitStringBlockRenderer(IArgumentHelper argumentHelper)
        {
            _argumentHelper = argumentHelper;
        }

        protected override Task<bool> RenderAsync(ISplitStringBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

	        var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            string toSplit = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.StringToSplit);

            List<string> splitters = new List<string>();
            bool useListSplitters = false;

		    // In case of String Splitting by list we collect all strings in the list and use that as args.

		    var variableArgument = block.Delimiter as IVariableReferenceArgument;
            // The list form is chosen only when the delimiter is a variable reference whose array
            // index is an expression made of exactly one integer argument equal to -1. Any other
            // shape falls back to evaluating the delimiter as text.
            if (variableArgument != null)
            {
	            var expressionArgument = variableArgument.ArrayIndex as ExpressionArgument;
                if (expressionArgument != null && expressionArgument.Expression.Count() == 1)
                {
	                var integerArgument = expressionArgument.Expression.First() as IntegerArgument;
                    if (integerArgument != null && integerArgument.Value == -1)
                    {
                        useListSplitters = true;

                        // Get all string values
                        var variables = context.GetExtension<IVariableTable>();

                        var variable = variables.GetVariable(variableArgument.Index, 0);
                        // Elements start at index 1, so index 0 is not used as a delimiter, and
                        // empty element values are skipped.
                        for (int i = 1; i <= variable.MaxIndex; i++)
                        {
                            var splitter = variable[i].Value.ToString();
                            if (!string.IsNullOrEmpty(splitter))
                            {
                                splitters.Add(splitter);
                            }
                        }
                    }
                }
            }

		    if (!useListSplitters)
		    {
			    string splitter = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Delimiter);

			    // An empty delimiter is not added; with no delimiters at all, String.Split treats
			    // white-space characters as separators.
			    if (!string.IsNullOrEmpty( splitter ) )
			    {
				    splitters.Add( splitter );
			    }
		    }

		    // Example: "a;;b" with delimiter ";" yields ["a","b"] and ResultCount 2, because the
		    // empty middle piece is removed.
		    var result = toSplit.Split(splitters.ToArray(), System.StringSplitOptions.RemoveEmptyEntries);

            _argumentHelper.SetVariableValue(context, block.Result, result);
            _argumentHelper.SetArgumentValue(block, context, block.ResultCount, result.Length);

            return Task.FromResult(false);
        }
    }
}
