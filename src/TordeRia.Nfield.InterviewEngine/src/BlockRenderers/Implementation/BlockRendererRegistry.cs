/*
 * In screen mode, discovers renderer classes through their attributes. The static Init binds each
 * class carrying BlockRendererDefinitionAttribute to itself as a singleton in the dependency
 * resolver. The constructor then fills the base class's dictionaries with lazy factories keyed by
 * block type and by question type, so each renderer is resolved from the resolver only on its
 * first lookup.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Reflection;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [EngineMode(EngineMode.Screen)]
    [Binding(typeof(IBlockRendererRegistry), Behavior = BindingBehavior.Singleton)]
    internal class BlockRendererRegistry : BlockRendererRegistryBase
    {
        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            // The list keeps a type from being bound twice if the scanner reports it more than
            // once.
            List<Type> registeredRendererTypes = new List<Type>();

            var scanner = new ClassScanner();
            scanner.ScanAllClassAttributes<BlockRendererDefinitionAttribute>((attribute, type) =>
            {
                if (!registeredRendererTypes.Contains(type))
                {
                    dependencyResolver.AddTypeBinding(type, type, BindingBehavior.Singleton);
                    registeredRendererTypes.Add(type);
                }
            });

            // Input item renderers are bound by QuestionTypeInputItemRendererRegistry, which the
            // resolver registers in every mode; binding them here too would bind them twice.
        }

        public BlockRendererRegistry(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            var scanner = new ClassScanner();
            scanner.ScanAllClassAttributes<BlockRendererDefinitionAttribute>((attribute, type) =>
            {
                // Dictionary.Add throws ArgumentException on a repeated key, so two renderer
                // classes declaring the same block type make construction fail.
                this._creators.Add(attribute.BlockType, new Lazy<IBlockRenderer>(() => dependencyResolver.Resolve<IBlockRenderer>(type)));
            });

            scanner.ScanAllClassAttributes<QuestionInputItemRendererDefinitionAttribute>((attribute, type) =>
            {
                // Likewise, each question type may be declared by only one input item renderer
                // class.
                this._creatorsQuestionTypeInputItem.Add(attribute.QuestionType, new Lazy<IQuestionTypeInputItemRenderer>(() => dependencyResolver.Resolve<IQuestionTypeInputItemRenderer>(type)));
            });
        }
    }
}
