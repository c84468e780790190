/*
 * Builds blocks from a length-prefixed binary stream. At construction it scans the assembly for
 * classes marked with BlockDefinitionAttribute and compiles a creator for each block type. An
 * unknown type yields a NullBlock instead of an error. CreateBlockFromReader reads the length and
 * then works through a partial reader sized by it. It decodes the type, creates the block, and
 * gives it the document and a fresh execution id. It attaches the block to its parent before
 * letting it load its contents, so the block is already in the tree while it loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;

using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Reflection;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [Binding(typeof (IBlockFactory), Behavior = BindingBehavior.Singleton)]
    internal class BlockFactory : IBlockFactory
    {
        private readonly IArgumentFactory _argumentFactory;
        private readonly IVariableFactory _variableFactory;
        private readonly IDictionary<BlockType, Func<IBlock>> _creators;

        public BlockFactory(IClassScanner classScanner, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(classScanner, "classScanner");
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            Ensure.ArgumentNotNull(variableFactory, "variableFactory");

            _variableFactory = variableFactory;
            _argumentFactory = argumentFactory;
            _creators = new Dictionary<BlockType, Func<IBlock>>();
            classScanner.ScanAllClassAttributes<BlockDefinitionAttribute>(RegisterAndAdd);
        }

        private void RegisterAndAdd(BlockDefinitionAttribute attribute, Type type)
        {
            _creators.Add(attribute.BlockType, System.Linq.Expressions.Expression.Lambda<Func<IBlock>>(System.Linq.Expressions.Expression.New(type)).Compile());
        }

        private IBlock CreateBlockForType(BlockType blockType)
        {
            Func<IBlock> creator;
            // Unknown block types do not throw; they become a NullBlock that remembers the type it
            // was read as.
            if (!_creators.TryGetValue(blockType, out creator))
            {
                IBlock nullBlock = new NullBlock(blockType);
                return nullBlock;
            }
            return creator();
        }

        public IBlock CreateBlockFromReader(IDocument<IBlock> document, IDocumentElement<IBlock> parent, Stream reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Read block length
            var blockLength = reader.ReadInt32();

            IBlock block;

            // In DataMap mode a NullBlock is left unattached. In every other case the block is
            // appended, provided the parent is not null.
            bool AppendBlock() =>
                !(document is Questionnaire questionnaire && questionnaire.Mode == QuestionnaireMode.DataMap &&
                  block is NullBlock);

            using (var partialReader = reader.GetPartialReader(blockLength))
            {
                // From C++ code: for blocks (no artificial blocks in C#)
                // MUST be 1 less than actual block type (MAIL = 0)
                var blockTypeInt = partialReader.ReadInt16();
                // The stored value is one less than the enum value, so a stored 0 becomes block
                // type 1.
                var blockType = (BlockType) (blockTypeInt + 1);

                block = CreateBlockForType(blockType);
                block.Document = document;
                // The cast throws InvalidCastException if the document is not an IQuestionnaire.
                block.ExecutionId = ((IQuestionnaire) document).GenerateNextExecutionId();
                if (AppendBlock() && parent != null)
                {
                    parent.AppendChild(block);
                }

                // The block reads its contents through the partial reader and with this factory,
                // so any nested blocks it reads come from within this block's length.
                block.LoadFrom(partialReader, this, _argumentFactory, _variableFactory);

                return block;
            }
        }
    }
}
