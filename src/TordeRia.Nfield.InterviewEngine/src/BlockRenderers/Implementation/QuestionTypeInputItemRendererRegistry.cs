/*
 * Finds renderer classes through their QuestionInputItemRendererDefinitionAttribute and serves one
 * renderer per question type. The static method binds each such class in the dependency resolver
 * as a singleton. Each registry instance then maps question types to lazy resolutions against its
 * own resolver, so a renderer is created on first lookup. For a renderer to be resolvable, the
 * static binding has to run on a resolver before an instance built on that resolver is asked for
 * it.
 */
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
        /// Binds each type with QuestionInputItemRendererDefinitionAttribute once, as a singleton.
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
                    // The scanner calls back once per attribute it reports, so a type can arrive
                    // more than once; the list makes sure AddTypeBinding runs only once per type.
                    if (!registeredRendererTypes.Contains(type))
                    {
                        dependencyResolver.AddTypeBinding(type, type, BindingBehavior.Singleton, false);
                        registeredRendererTypes.Add(type);
                    }
                });
        }

        /// <summary>
        /// Each engine's registry maps question types to renderers of its own resolver, so two
        /// engines in one process (an interview engine and the data map's) keep apart.
        /// </summary>
        private readonly IDictionary<QuickCodeQuestionType, Lazy<IQuestionTypeInputItemRenderer>> Creators =
            new Dictionary<QuickCodeQuestionType, Lazy<IQuestionTypeInputItemRenderer>>();

        public QuestionTypeInputItemRendererRegistry(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            // Dictionary.Add throws if two renderer classes name the same question type. Each Lazy
            // resolves its type at most once and keeps the result.
            new ClassScanner().ScanAllClassAttributes<QuestionInputItemRendererDefinitionAttribute>((attribute, type) =>
                Creators.Add(attribute.QuestionType,
                    new Lazy<IQuestionTypeInputItemRenderer>(() => dependencyResolver.Resolve<IQuestionTypeInputItemRenderer>(type))));
        }

        public IQuestionTypeInputItemRenderer GetRendererForQuestionType(QuickCodeQuestionType questionType)
        {
            Lazy<IQuestionTypeInputItemRenderer> creator;
            // An unmapped question type gives null, not an exception; callers must handle that.
            return Creators.TryGetValue(questionType, out creator) ? creator.Value : null;
        }
    }
}
