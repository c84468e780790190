/*
 * Carries a survey id and the name of a PDF document to show, and ToString lists both.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class DisplayPdfDocumentCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string DocumentName { get; set; }

        public override string ToString()
        {
            return "Survey id: " + SurveyId + ". Document name: " + DocumentName;
        }
    }
}
