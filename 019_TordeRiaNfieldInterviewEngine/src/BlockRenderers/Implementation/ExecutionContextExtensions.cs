/*
 * Decides which navigation buttons a screen may show. A button is allowed unless its name is in
 * the survey's unavailable list. On top of that, Back also needs a previous position and Pause
 * needs a non-empty respondent key.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    internal static class ExecutionContextExtensions
    {
        /// <summary>
        /// Matches by button name only, so disabling a name in the survey hides every button
        /// definition carrying that name.
        /// </summary>
        public static bool CanShowButton(this ISurvey survey, ButtonDefinition button)
        {
            return !survey.UnavailableButtonsDefinition.Contains(button.Name);
        }

        /// <summary>
        /// Builds a new list each call, always in the order Back, Next, Pause. For example, on the
        /// first screen with no respondent key and nothing disabled, the result is just [Next].
        /// </summary>
        public static ICollection<ButtonDefinition> GetAvailableButtons(this IExecutionContext context)
        {
            var position = context.GetExtension<IPosition>();

            var availableButtons = new List<ButtonDefinition>();

            if (position.HasPrevious
                && context.Survey.CanShowButton(ButtonDefinition.Back))
            {
                availableButtons.Add(ButtonDefinition.Back);
            }
            if (context.Survey.CanShowButton(ButtonDefinition.Next))
            {
                availableButtons.Add(ButtonDefinition.Next);
            }
            if (!string.IsNullOrEmpty(context.RespondentKey)
                && context.Survey.CanShowButton(ButtonDefinition.Pause))
            {
                availableButtons.Add(ButtonDefinition.Pause);
            }

            return availableButtons;
        }
    }
}
