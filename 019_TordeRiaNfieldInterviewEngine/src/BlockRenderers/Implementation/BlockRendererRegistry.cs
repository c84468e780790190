/*
 * Builds a map from block type to renderer factory once, when it is constructed, by scanning this
 * assembly for BlockRendererDefinitionAttribute. Each attributed class is bound as a singleton in
 * the resolver. Lookups resolve through that binding, and unmapped types get a fresh
 * NullBlockRenderer.
 */
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Reflection;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System;
    using System.Collections.Generic;

    [Binding(typeof(IBlockRendererRegistry), Behavior = BindingBehavior.Singleton)]
    internal class BlockRendererRegistry : IBlockRendererRegistry
    {
        /// <summary>
        /// Adding a duplicate key throws ArgumentException. So two attributes that declare the same
        /// block type make construction fail.
        /// </summary>
        internal readonly IDictionary<BlockType, FuncCallback<IBlockRenderer>> _creators;

        public BlockRendererRegistry(IDependencyResolver dependencyResolver, IAssemblyScanner assemblyScanner)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(assemblyScanner, "assemblyScanner");
            _creators = new Dictionary<BlockType, FuncCallback<IBlockRenderer>>();
            var registeredRendererTypes = new List<Type>();

            assemblyScanner.ScanAllClassAttributes<BlockRendererDefinitionAttribute>(GetType().Assembly,
                (attribute, type) =>
                {
                    // One class may carry several attributes for different block types. The list
                    // ensures it is bound only once while still getting a creator for each type.
                    if (!registeredRendererTypes.Contains(type))
                    {
                        dependencyResolver.AddBindings(new TypeBinder(type, BindingBehavior.Singleton));
                        registeredRendererTypes.Add(type);
                    }

                    // The lambda captures type, so resolution is deferred until a renderer is
                    // requested.
                    _creators.Add(attribute.BlockType, () => dependencyResolver.Resolve<IBlockRenderer>(type));
                });
        }

        public IBlockRenderer GetRendererForBlockType(BlockType blockType)
        {
            FuncCallback<IBlockRenderer> creator = null;
            if (_creators.TryGetValue(blockType, out creator))
            {
                return creator();
            }

            return new NullBlockRenderer();
        }
    }
}
