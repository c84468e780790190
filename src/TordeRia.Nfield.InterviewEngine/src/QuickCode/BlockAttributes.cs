/*
 * Marks argument and block classes with the enum value they handle. The factories scan the
 * assembly for these marks and build one creator per value. Each class may carry at most one of
 * each attribute.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal sealed class ArgumentDefinitionAttribute : Attribute
    {
        public ArgumentDefinitionAttribute(ArgumentType argumentType)
        {
            ArgumentType = argumentType;            
        }

        public ArgumentType ArgumentType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal sealed class BlockDefinitionAttribute : Attribute
    {
        public BlockDefinitionAttribute(BlockType blockType)
        {
            BlockType = blockType;            
        }

        public BlockType BlockType { get; private set; }
    }
}
