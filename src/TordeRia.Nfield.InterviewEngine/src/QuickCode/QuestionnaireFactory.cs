/*
 * Creates questionnaires through the dependency resolver and, when given quick-code bytes, loads
 * them into the new instance.
 */
using System.IO;

using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    [Binding(typeof (IQuestionnaireFactory), Behavior = BindingBehavior.Singleton)]
    internal class QuestionnaireFactory : IQuestionnaireFactory
    {
        private readonly IDependencyResolver _resolver;

        public QuestionnaireFactory(IDependencyResolver resolver)
        {
            Ensure.ArgumentNotNull(resolver, "resolver");
            _resolver = resolver;
        }

        public IQuestionnaire CreateQuestionnaire()
        {
            return _resolver.Resolve<IQuestionnaire>();
        }

        public IQuestionnaire CreateQuestionnaire(string surveyId, long eTag, byte[] quickCode)
        {
            Ensure.ArgumentNotNull(quickCode, "quickCode");

            var questionnaire = CreateQuestionnaire();
            // The node id joins the survey id and eTag with '#'; for example, survey "S1" with
            // eTag 7 gives "S1#7".
            questionnaire.NodeId = surveyId + "#" + eTag;

            // The stream wraps the caller's byte array and is disposed once loading finishes.
            using (var memoryStream = new MemoryStream(quickCode))
            {
                memoryStream.Position = 0;
                questionnaire.LoadFrom(memoryStream);
            }

            return questionnaire;
        }
    }
}
