/*
 * Creates one ExecutionContext per interview through the dependency resolver. The constructor
 * binds the ExecutionContext type on the resolver, and CreateContext passes all resolved context
 * extensions and the survey as named constructor arguments. The resolver supplies the other
 * constructor parameters.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
   using System.Collections.Generic;
   using System.ServiceModel;

   using TordeRia;
   using TordeRia.DependencyInjection;

   [Binding(typeof(IExecutionContextFactory), Behavior = BindingBehavior.Singleton)]
   internal class ExecutionContextFactory : IExecutionContextFactory
   {
      #region Constants and Fields

      private readonly IDependencyResolver _resolver;

      #endregion

      #region Constructors and Destructors

      public ExecutionContextFactory(IDependencyResolver resolver)
      {
         Ensure.ArgumentNotNull(resolver, "resolver");

         // This binding must be in place before CreateContext can resolve an ExecutionContext.
         this._resolver = resolver;
         this._resolver.AddBindings(new TypeBinder(typeof(ExecutionContext)));
      }

      #endregion

      #region Public Methods and Operators

      public IExecutionContext CreateContext(string respondentKey, ISurvey survey, string interviewerId)
      {
         // The dictionary keys match the ExecutionContext constructor parameter names "extensions"
         // and "survey". The log and the variable table factory are left for the resolver to
         // supply.
         var arguments = new Dictionary<string, object> { { "extensions", this._resolver.ResolveAll<IExtension<ExecutionContext>>() }, { "survey", survey } };

         var executionContext = this._resolver.ResolveWithInjectedArguments<ExecutionContext>(arguments);
         // These properties have internal setters and are not constructor parameters, so they are
         // set after resolution.
         executionContext.RespondentKey = respondentKey;
         executionContext.InterviewerId = interviewerId;

         return executionContext;
      }

      #endregion
   }
}
