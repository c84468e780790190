/*
 * Creates a questionnaire instance and takes no arguments.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IQuestionnaireFactory
    {
        IQuestionnaire CreateQuestionnaire();
    }
}
