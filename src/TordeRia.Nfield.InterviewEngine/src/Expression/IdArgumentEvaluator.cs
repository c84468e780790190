/*
 * Builds an identifier from its parts at evaluation time. Plain text blocks are copied, and buffer
 * blocks are evaluated through the expression evaluator and appended as text. The finished string
 * is pushed as an IdEvaluatorResult, or as the shared interview-dependent result if any part's
 * value is not yet known.
 */
using System.Collections.Generic;
using System.Text;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.Id)]
    internal class IdArgumentEvaluator : EvaluatorBase<IIdArgument>
    {
        #region Fields

        private readonly IExpressionEvaluator _expressionEvaluator;

        #endregion

        #region .ctor

        public IdArgumentEvaluator(IExpressionEvaluator expressionEvaluator)
        {
            _expressionEvaluator = expressionEvaluator;
        }

        #endregion

        #region Overrides of Evaluator<IIdArgument>

        protected override void Evaluate(IIdArgument argument, Stack<IExpressionEvaluatorResult> argumentStack,
            IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(argument, "argument");
            Ensure.ArgumentNotNull(argumentStack, "argumentStack");
            Ensure.ArgumentNotNull(context, "context");

            var idValue = new StringBuilder();
            // Walks the id's child blocks in order. Blocks that are neither plain text nor buffers
            // add nothing.
            for (var block = argument.Id.FirstChildElement; block != null; block = block.NextSiblingElement)
            {
                var simpleTextBlock = block as ISimpleTextBlock;
                if (simpleTextBlock != null)
                {
                    idValue.Append(simpleTextBlock.Text);
                }
                else
                {
                    var bufferBlock = block as IBufferBlock;
                    if (bufferBlock != null)
                    {
                        var evaluatedVariableReference =
                            _expressionEvaluator.EvaluateArgument(bufferBlock.VariableReference, context);

                        // Stops at once and discards any text already built.
                        if (evaluatedVariableReference.IsInterviewDependent)
                        {
                            argumentStack.Push(GeneralEvaluatorResult.InterviewDependentEvaluatorResult);
                            return;
                        }
                        // Appends the result's ToString, so a value of 3 after the text Q gives
                        // Q3; numeric results use invariant formatting.
                        idValue.Append(evaluatedVariableReference);
                    }
                }
            }

            argumentStack.Push(new IdEvaluatorResult(idValue.ToString()));
        }

        #endregion
    }
}
