/*
 * Carries a survey id and a file name; ToString shows only the survey id, so the file name is
 * absent from the text.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// PlayMediaCommandParameter
    /// </summary>
    public class PlayMediaCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string FileName { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}".FormatInvariant(SurveyId);
        }
    }
}
