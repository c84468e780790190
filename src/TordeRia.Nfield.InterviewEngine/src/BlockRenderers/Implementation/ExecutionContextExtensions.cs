/*
 * Helpers over the survey and execution context. They decide which navigation buttons a screen
 * offers, honoring the survey's list of unavailable button names. They also find the answer set to
 * use, whichever answer source the context provides.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    internal static class ExecutionContextExtensions
    {
        public static bool CanShowButton(this ISurvey survey, ButtonDefinition button)
        {
            // A button is shown unless its Name appears in UnavailableButtonsDefinition, so an
            // empty list allows every button.
            return !(survey.UnavailableButtonsDefinition.Contains(button.Name));
        }

        /// <summary>
        /// The list is built in Back, Next, Pause order. Back needs both a previous position and
        /// forFirstInBlock, and Pause needs a non-empty respondent key. Example: a first screen
        /// with no previous position and no key yields just Next, if the survey allows it.
        /// </summary>
        public static ICollection<ButtonDefinition> GetAvailableButtons(this IExecutionContext context, bool forFirstInBlock)
        {
            var position = context.GetExtension<IPosition>();
            var buttons = new List<ButtonDefinition>();

            if (position.HasPrevious && forFirstInBlock && context.Survey.CanShowButton(ButtonDefinition.Back))
                buttons.Add(ButtonDefinition.Back);

            if (context.Survey.CanShowButton(ButtonDefinition.Next))
                buttons.Add(ButtonDefinition.Next);

            var isRespondentPause = !string.IsNullOrEmpty(context.RespondentKey);
            if (isRespondentPause && context.Survey.CanShowButton(ButtonDefinition.Pause))
                buttons.Add(ButtonDefinition.Pause);

            return buttons;
        }
        public static IEnumerable<Answer> Answers(this IExecutionContext context)
        {
            // The respondent answers are tried first, then the current entry of the answer
            // history, then an empty sequence, so the result is never null.
            var answers =
                context.GetExtension<IRespondentAnswers>()?.Answers ??
                context.GetExtension<IAnswerHistory>()?.Current?.Answers ??
                Enumerable.Empty<Answer>();


            return answers;
        }
    }
}
