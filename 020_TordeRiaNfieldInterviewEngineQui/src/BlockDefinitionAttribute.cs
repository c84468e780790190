/*
 * Marks a class as the implementation of one BlockType, so that BlockFactory's assembly scan
 * registers a creator for that type.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BlockDefinitionAttribute : Attribute
    {
        public BlockDefinitionAttribute(BlockType blockType)
        {
            BlockType = blockType;
        }

        public BlockType BlockType { get; private set; }
    }
}
