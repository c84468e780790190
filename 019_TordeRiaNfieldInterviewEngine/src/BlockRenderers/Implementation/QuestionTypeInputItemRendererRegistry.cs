/*
 * Maps question types to factories for input-item renderers. The map is built by scanning this
 * assembly for QuestionInputItemRendererDefinitionAttribute. Each attributed type is bound once as
 * a singleton, and each attribute adds a factory that resolves that type when asked. A question
 * type with no entry yields null.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System;
    using System.Collections.Generic;
    using DependencyInjection;
    using Reflection;
    using QuickCode;

    [Binding(typeof(IQuestionTypeInputItemRendererRegistry), Behavior = BindingBehavior.Singleton)]
    internal class QuestionTypeInputItemRendererRegistry : IQuestionTypeInputItemRendererRegistry
    {
        internal readonly IDictionary<QuickCodeQuestionType, FuncCallback<IQuestionTypeInputItemRenderer>> Creators;

        public QuestionTypeInputItemRendererRegistry(IDependencyResolver dependencyResolver, IAssemblyScanner assemblyScanner)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(assemblyScanner, "assemblyScanner");

            Creators = new Dictionary<QuickCodeQuestionType, FuncCallback<IQuestionTypeInputItemRenderer>>();

            var registeredRendererTypes = new List<Type>();
            assemblyScanner.ScanAllClassAttributes<QuestionInputItemRendererDefinitionAttribute>(
                GetType().Assembly,
                (attribute, type) =>
                    {
                        // One type may carry several attributes; it is bound only once, but each
                        // attribute still adds its own mapping.
                        if (!registeredRendererTypes.Contains(type))
                        {             
                            dependencyResolver.AddBindings(new TypeBinder(type, BindingBehavior.Singleton));
                            registeredRendererTypes.Add(type);
                        }
                        // Dictionary.Add throws if two attributes name the same question type. The
                        // type is captured, so resolution waits until GetRendererForQuestionType.
                        Creators.Add(attribute.QuestionType, () => dependencyResolver.Resolve<IQuestionTypeInputItemRenderer>(type));
                    });
        }

        public IQuestionTypeInputItemRenderer GetRendererForQuestionType(QuickCodeQuestionType questionType)
        {
            FuncCallback<IQuestionTypeInputItemRenderer> creator = null;
            if (Creators.TryGetValue(questionType, out creator))
            {
                return creator();
            }
            return null;
        }
    }
}
