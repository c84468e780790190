using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.Reflection;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [Binding(typeof (IQuestionTypeInputItemRendererRegistry), Behavior = BindingBehavior.Singleton)]
    class QuestionTypeInputItemRendererRegistry : IQuestionTypeInputItemRendererRegistry
    {
        /// <summary>
        /// Scans all types with QuestionInputItemRendererDefinitionAttribute and maps each question
        /// type to a lazily resolved renderer.
        /// </summary>
        [StaticInitMethod]
        public static void RegisterInputItems(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            var registeredRendererTypes = new List<Type>();

            var scanner = new ClassScanner();

            scanner.ScanAllClassAttributes<QuestionInputItemRendererDefinitionAttribute>(
                (attribute, type) =>
                {
                    // One type may carry several attributes; it is bound once as a singleton but
                    // mapped for each question type.
                    if (!registeredRendererTypes.Contains(type))
                    {
                        dependencyResolver.AddTypeBinding(type, type, BindingBehavior.Singleton, false);
                        registeredRendererTypes.Add(type);
                    }
                    // Dictionary.Add throws if two renderers claim the same question type.
                    Creators.Add(attribute.QuestionType,
                        new Lazy<IQuestionTypeInputItemRenderer>(() => dependencyResolver.Resolve<IQuestionTypeInputItemRenderer>(type)));
                });
        }

        /// <summary>
        /// Static and filled only by RegisterInputItems, so lookups before that call find nothing.
        /// </summary>
        internal static readonly IDictionary<QuickCodeQuestionType, Lazy<IQuestionTypeInputItemRenderer>> Creators =
            new Dictionary<QuickCodeQuestionType, Lazy<IQuestionTypeInputItemRenderer>>();

        public IQuestionTypeInputItemRenderer GetRendererForQuestionType(QuickCodeQuestionType questionType)
        {
            Lazy<IQuestionTypeInputItemRenderer> creator;
            // An unregistered question type gives null, not an exception.
            return Creators.TryGetValue(questionType, out creator) ? creator.Value : null;
        }
    }
}
