/*
 * Expression evaluator bound as a singleton only when the engine runs in DataMap mode. Its init
 * runs the base registration and also registers evaluator types tagged for data maps. The
 * constructor adds those data-map evaluators on top of the base ones.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.Expression.DataMap
{
    [EngineMode(EngineMode.DataMap)]
    [Binding(typeof(InterviewExecution.IExpressionEvaluator), Behavior = BindingBehavior.Singleton)]
    internal class ExpressionDataMapEvaluator : ExpressionEvaluator
    {
        [StaticInitMethod]
        public new static void Init(IDependencyResolver dependencyResolver)
        {
            InterviewEngine.Expression.ExpressionEvaluator.Init(dependencyResolver);
            InterviewEngine.Expression.ExpressionEvaluator.RegisterEvaluatorTypes<EvaluatorDataMapDefinitionAttribute>(dependencyResolver);
        }

        public ExpressionDataMapEvaluator(IDependencyResolver dependencyResolver)
            : base(dependencyResolver)
        {
            this.AddEvaluators<EvaluatorDataMapDefinitionAttribute>(dependencyResolver);
        }
    }
}
