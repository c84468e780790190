/*
 * Builds the data-map block-renderer lookup from classes marked with DataMapRendererDefinition or
 * DataMapQuestionInputItemRendererDefinition. Init must run first: it binds every type found to
 * itself as a singleton in the resolver. The constructor then scans again and maps each block type
 * and each question type to a Lazy that resolves that class, so a renderer is created only on
 * first request, through the bindings Init made.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Reflection;
using System;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [EngineMode(EngineMode.DataMap)]
    [Binding(typeof(IBlockRendererRegistry), Behavior = BindingBehavior.Singleton)]
    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    internal class DataMapRendererRegistry : BlockRendererRegistryBase
    {
        [StaticInitMethod]
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, nameof(dependencyResolver));

            // One class can carry several attributes (the include/exclude/copy renderer has
            // three), and the scanner calls back once per attribute; this list keeps each type to
            // a single binding.
            var registeredRendererTypes = new List<Type>();
            var scanner = new ClassScanner();
            scanner.ScanAllClassAttributes<DataMapRendererDefinitionAttribute>((attribute, type) =>
            {
                if (!registeredRendererTypes.Contains(type))
                {
                    dependencyResolver.AddTypeBinding(type, type, BindingBehavior.Singleton);
                    registeredRendererTypes.Add(type);
                }
            });
            // The list is shared with the first scan, so a class marked with both kinds of
            // attribute is still bound only once.
            scanner.ScanAllClassAttributes<DataMapQuestionInputItemRendererDefinitionAttribute>((attribute, type) =>
            {
                if (!registeredRendererTypes.Contains(type))
                {
                    dependencyResolver.AddTypeBinding(type, type, BindingBehavior.Singleton);
                    registeredRendererTypes.Add(type);
                }
            });
        }

        public DataMapRendererRegistry(
            IDependencyResolver dependencyResolver)
        {
            var scanner = new ClassScanner();
            scanner.ScanAllClassAttributes<DataMapRendererDefinitionAttribute>((attribute, type) =>
            {
                // Resolution is deferred inside the Lazy, so building the registry does not
                // construct any renderer.
                this._creators.Add(attribute.BlockType, new Lazy<IBlockRenderer>(() => dependencyResolver.Resolve<IBlockRenderer>(type)));
            });
            scanner.ScanAllClassAttributes<DataMapQuestionInputItemRendererDefinitionAttribute>((attribute, type) =>
            {
                this._creatorsQuestionTypeInputItem.Add(attribute.QuestionType, new Lazy<IQuestionTypeInputItemRenderer>(() => dependencyResolver.Resolve<IQuestionTypeInputItemRenderer>(type)));
            });
        }
    }
}
