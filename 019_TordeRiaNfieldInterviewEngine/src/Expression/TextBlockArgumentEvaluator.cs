/*
 * Wraps the text block carried by a text block argument in a block result, ignoring the context
 * and any remaining arguments.
 */
using System.Collections.Generic;

using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.TextBlock)]
    internal class TextBlockArgumentEvaluator : EvaluatorBase<ITextBlockArgument>
    {
        protected override IExpressionEvaluatorResult Evaluate(ITextBlockArgument argument,
                                                               IEnumerator<IArgument> argumentEnumerator,
                                                               IEvaluatorContext context,
                                                               IExpressionEvaluatorResult rightHandSide)
        {
            argument.ArgumentNotNull("argument");
            Unused.Parameters(argumentEnumerator, context, rightHandSide);
            // The block is passed on as it is, the same result type that
            // QuestionCategoryArgumentEvaluator returns for a category it finds.
            return new BlockEvaluatorResult(argument.TextBlock);
        }
    }
}
