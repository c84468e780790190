/*
 * Renders quota blocks by reusing the save-block rendering with two changes: each answer value is
 * turned into a trimmed string, and rendering runs inside a language scope created from the
 * execution context with an empty language argument.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Quota)]
    internal sealed class QuotaBlockRenderer : SaveBlockRenderer
    {
        public QuotaBlockRenderer(ICurrentAnswerHelper currentAnswerHelper, IAnswerHelper answerHelper)
            : base(currentAnswerHelper, answerHelper)
        {
        }

        /// <summary>
        /// The base save logic computes the value first; only its result is passed through
        /// ToTrimmedString before being returned.
        /// </summary>
        protected override object GetValueForAnswer(IQuestionBlock block, IExecutionContext context, bool asText, string answer, bool isArrayReference)
        {
            return base.GetValueForAnswer(block, context, asText, answer, isArrayReference).ToTrimmedString();
        }

        protected override Task<bool> RenderAsync(ISaveBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // Both arguments are checked before the scope is opened, so a null fails here rather
            // than inside LanguageScope or the base rendering.
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            using (new LanguageScope(context, String.Empty))
            {
                return base.RenderAsync(block, context, cancellationToken);
            }
        }
    }
}
