/*
 * Runs a get-data block. It evaluates the query text, fetches rows through the context's
 * IExternalDataProvider, and writes either a negated error code or the row count into the result
 * variable. On success it copies column values into the block's output variables, matching them by
 * name. A scalar variable takes its value from the first row. An array variable takes one row per
 * element, up to its array length. Both paths return false.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
	[BlockRendererDefinition(BlockType.GetData)]
	internal sealed class GetDataBlockRenderer : CompoundBlockRendererBase<IGetDataBlock>
	{
		private readonly IArgumentHelper _argumentHelper;

		public GetDataBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper)
			: base(blockRendererRegistry)
		{
			Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
			this._argumentHelper = argumentHelper;
		}

		protected override async Task<bool> RenderAsync(IGetDataBlock block, IExecutionContext context, CancellationToken cancellationToken)
		{
			Ensure.ArgumentNotNull(block, "block");
			Ensure.ArgumentNotNull(context, "context");

			var evaluatorContext = context.GetExtension<IEvaluatorContext>();

			var externalDataProvider = context.GetExtension<IExternalDataProvider>();
			// The query is text evaluated against the evaluator context, so it can differ between
			// interviews for the same block.
			var query = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Query);

			var data = await externalDataProvider.GetDataAsync(query, cancellationToken).ConfigureAwait(false);
			// Only a positive error code counts as failure. The result then gets its negation, so
			// error 3 stores -3, and no output variable is touched.
			if (data.ErrorCode > 0)
			{
				this._argumentHelper.SetArgumentValue(block, context, block.Result, -data.ErrorCode);
				return false;
			}

			// Count() enumerates the rows: four rows store 4, and an empty response stores 0 and
			// leaves every output variable unchanged.
			this._argumentHelper.SetArgumentValue(block, context, block.Result, data.Data.Count());
			SetVariableValues(data, block.Variables, context, evaluatorContext);
			return false;
		}

		private static void SetVariableValues(ExternalData data, IList<IVariableReferenceArgument> variables, IExecutionContext executionContext, IEvaluatorContext evaluatorContext)
		{
			// The projection is deferred, so definitions are looked up again for each row of the
			// outer loop.
			var variablesData = variables
						.Select(variableReference => new { variableReference, definition = evaluatorContext.GetVariableDefinition(variableReference.Index) })
						.Select(a => new
						{
							a.definition.Name,
							IsArray = a.definition.IsArray(),
							a.definition.ArrayLength,
							a.variableReference.Index,
							a.definition.VariableType
						});

			var valueHelper = executionContext.GetExtension<IVariableValuesHelper>();

			int rowNumber = 0;
			foreach (var dataRow in data.Data)
			{
				foreach (var variable in variablesData)
				{
					int numberToSet = 0;
					// Array elements are numbered from 1, so row 0 fills element 1 and row 2 fills
					// element 3. Rows at or past ArrayLength are skipped, so with ArrayLength 2 a
					// third row fills nothing.
					if (variable.IsArray)
					{
						if (rowNumber >= variable.ArrayLength)
							continue;
						numberToSet = rowNumber + 1;
					}
					else if (rowNumber > 0)
					{
						// A non-array variable uses element 0 and takes only the first row.
						continue;
					}

					// Column names are compared ignoring case, and the first match wins. A missing
					// column or a null value becomes an empty string.
					var value = dataRow.Data.Where(kv => kv.Key.Equals(variable.Name, System.StringComparison.OrdinalIgnoreCase))
						.Select(kv => kv.Value)
						.FirstOrDefault() ?? string.Empty;

					if (variable.VariableType == VariableType.Numeric)
						valueHelper.SetVariableValue(variable.Index, numberToSet, new StringExpressionEvaluatorResult(value).ToDouble());
					else
						valueHelper.SetVariableValue(variable.Index, numberToSet, value);
				}

				rowNumber++;
			}
		}
	}
}
