/*
 * Maps block types and question types to renderers through dictionaries of Lazy factories that
 * subclasses fill. A renderer is created on its first lookup through Lazy.Value and then reused.
 * Unknown keys are handled differently for each kind of lookup.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    internal class BlockRendererRegistryBase : IBlockRendererRegistry
    {
        internal readonly IDictionary<BlockType, Lazy<IBlockRenderer>> _creators = new Dictionary<BlockType, Lazy<IBlockRenderer>>();
        internal readonly IDictionary<QuickCodeQuestionType, Lazy<IQuestionTypeInputItemRenderer>> _creatorsQuestionTypeInputItem = new Dictionary<QuickCodeQuestionType, Lazy<IQuestionTypeInputItemRenderer>>();

        public IBlockRenderer GetRendererForBlockType(BlockType blockType)
        {
            Lazy<IBlockRenderer> result;
            // An unregistered block type gets a new NullBlockRenderer on every call instead of
            // null, so callers can render any child without a null check.
            if (!this._creators.TryGetValue(blockType, out result))
            {
                return new NullBlockRenderer();
            }

            return result.Value;
        }

        public IQuestionTypeInputItemRenderer GetRendererForQuestionType(QuickCodeQuestionType questionType)
        {
            Lazy<IQuestionTypeInputItemRenderer> result;
            // An unregistered question type yields null, so callers must check the result before
            // using it.
            if (!this._creatorsQuestionTypeInputItem.TryGetValue(questionType, out result))
            {
                return null;
            }

            return result.Value;           
        }
    }
}
