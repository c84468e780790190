/*
 * Creates questionnaires either without arguments or from a survey id, an ETag and QuickCode
 * bytes.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine
{
    public interface IQuestionnaireFactory
    {
        IQuestionnaire CreateQuestionnaire();

        IQuestionnaire CreateQuestionnaire(string surveyId, long eTag, byte[] quickCode);
    }
}
