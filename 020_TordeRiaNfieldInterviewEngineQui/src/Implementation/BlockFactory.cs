/*
 * Creates blocks from a length-prefixed binary stream and attaches them to the document tree. The
 * constructor scans the assembly for classes with BlockDefinitionAttribute. It maps each BlockType
 * to a resolver callback that injects the target document as the "document" constructor argument.
 * Reading takes a 32-bit length and confines further reads to that many bytes. It then decodes the
 * type, builds the block, appends it to its parent, and only after that loads the block's
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.StructuredDocuments;
using TordeRia.Reflection;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [Binding(typeof(IBlockFactory), Behavior = BindingBehavior.Singleton)]
    internal class BlockFactory : IBlockFactory
    {
        internal readonly IDictionary<BlockType, FuncCallback<IDocument<IBlock>, IBlock>>
            _creators = new Dictionary<BlockType, FuncCallback<IDocument<IBlock>, IBlock>>();

        public BlockFactory(IDependencyResolver dependencyResolver, IAssemblyScanner assemblyScanner)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(assemblyScanner, "assemblyScanner");

            assemblyScanner.ScanAllClassAttributes(
                GetType().Assembly,
                (BlockDefinitionAttribute attribute, Type type) => _creators.Add(
                    attribute.BlockType,
                    document => dependencyResolver.ResolveWithInjectedArgument<IBlock>(type, "document", document)
                )
            );
        }

        private IBlock CreateBlockForType(IDocument<IBlock> document, BlockType blockType)
        {
            FuncCallback<IDocument<IBlock>, IBlock> creator;
            // An unregistered type falls back to a NullBlock that carries the type, instead of
            // throwing.
            return _creators.TryGetValue(blockType, out creator) ? creator(document) : new NullBlock(document, blockType);
        }

        #region IBlockFactory Members

        public IBlock CreateBlockFromReader(IDocument<IBlock> document, IDocumentElement<IBlock> parent, IStreamReader reader)
        {
            Ensure.ArgumentNotNull ( reader, "reader" );
            Ensure.ArgumentNotNull ( parent, "parent" );

            int blockLength = reader.ReadInt32();

            // The partial reader limits the block to blockLength bytes, so one block's reads
            // cannot run into the next block's data.
            using (IStreamReader blockReader = reader.GetPartialReader(blockLength))
            {
                var blockTypeId = blockReader.ReadInt16();
                // Stored IDs are one lower than the BlockType values, so a stored 0 maps to
                // BlockType value 1.
                var blockType = (BlockType)(blockTypeId + 1);
                IBlock block = CreateBlockForType(document, blockType );
                // The block is attached before LoadFrom because loading can look at Parent.
                // ControlBlock registers itself with its holder, and CallSubroutineBlock searches
                // upward for the enclosing INewBlock.
                parent.AppendChild((IDocumentElement<IBlock>)block);
                block.LoadFrom(blockReader);
                return block;
            }
        }

        #endregion
    }
}
