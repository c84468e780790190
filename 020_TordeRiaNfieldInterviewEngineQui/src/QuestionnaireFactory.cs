/*
 * A singleton factory that passes each request for a questionnaire to the dependency resolver, so
 * the IQuestionnaire binding decides which instance comes back.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
	using TordeRia.DependencyInjection;

	[Binding(typeof(IQuestionnaireFactory), Behavior = BindingBehavior.Singleton)]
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
	}
}
